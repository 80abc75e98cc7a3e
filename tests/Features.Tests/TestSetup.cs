using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The parts keep their state in statics (configuration, cache paths, singletons): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QBOWinClient.Tests
{
    /// <summary>
    /// Points the client's app-data folder (cache folders, logs) at a fresh temp folder before any
    /// part computes a path from it.
    /// </summary>
    static class TestEnv
    {
        public static readonly string AppData = TestUtil.NewTempDir();

        static TestEnv()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        public static void Init()
        {
        }
    }

    /// <summary>
    /// Runs the tests of a class in the order of their names.
    /// </summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
