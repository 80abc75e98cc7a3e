/*
 * Turns an exception and the caller details captured by ReportCrash into an ExceptionData record
 * for the crash report. QBCrashReporter builds it with the caller's file, member, line and
 * generated crash code, then serializes it into the report folder. Every argument may be null.
 */
using System;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Exception Information.
    /// </summary>
    internal class ExceptionInformation : Information
    {
        private string FileName { get; set; }
        private string CrashCode { get; set; }
        private string LineNumber { get; set; }
        private string FunctionName { get; set; }
        
        /// <summary>
        /// May be null, as when ReportCrash runs without an exception; Generate then fills only the
        /// caller fields.
        /// </summary>
        private Exception ExceptionInfo { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionInformation"/> class.
        /// </summary>
        /// <param name="ex">The Exception object.</param>
        public ExceptionInformation(Exception ex = null, string fileName = null, string lineNumber = null, string functionName=null, string crashCode = null)
        {
            this.ExceptionInfo = ex;
            this.FileName = fileName;
            this.LineNumber = lineNumber;            
            this.FunctionName = functionName;
            this.CrashCode = crashCode;
        }

        /// <summary>
        /// Generates the Exception Information.
        /// </summary>
        /// <returns>Exception Information</returns>
        public override Data Generate()
        {
            ExceptionData excData = new ExceptionData();
            try
            {

                if (this.FileName != null)
                {
                    excData.FileName = this.FileName;
                }

                if (this.FunctionName != null)
                {
                    excData.FunctionName = this.FunctionName;
                }

                if (this.LineNumber != null)
                {
                    excData.LineNumber = this.LineNumber;
                }

                if (this.ExceptionInfo != null)
                {
                    // The crash code is copied only in this branch, so a report with no exception
                    // carries null for it even when one was passed in.
                    excData.CrashCode = this.CrashCode;
                    excData.Source = this.ExceptionInfo.Source;
                    excData.Message = this.ExceptionInfo.Message;
                    excData.StackTrace = this.ExceptionInfo.StackTrace;
                    // TargetSite can be null, so only its Name is taken when present.
                    excData.TargetSite = this.ExceptionInfo.TargetSite != null ? this.ExceptionInfo.TargetSite.Name : null;
                    excData.HRESULT = this.ExceptionInfo.HResult.ToString();                    
                }
            }
            catch (Exception)
            { 
            }

            // A failure keeps whatever fields were set and still returns the record, never null.
            return excData;
        }
    }
}
