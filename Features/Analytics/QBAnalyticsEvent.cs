// This class encapsulates all methods required to track any event.

using System;
using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Features.Analytics
{

    /// <summary>
    /// Holds one event's category, action, timestamp and segment dictionary. The three setters also
    /// copy their value into the segments, so after GetDictionary the data appears both at the top
    /// level and inside segments.
    /// </summary>
    internal class QBAnalyticsEvent
    {
        //Private variables
        private string _action;
        private string _category;
        private int _timeStamp;
        private Dictionary<string, object> _segments;

        //Public Properties
        public string Action
        {
            get
            {
                return this._action;
            }

            set
            {
                _action = value;
                this.SetSegmentWithName(QBDAnalyticsEvent.SEGMENT_ACTION_KEY, _action);
            }
        }
        public string Category
        {
            get
            {
                return this._category;
            }

            set
            {
                _category = value;
                this.SetSegmentWithName(QBDAnalyticsEvent.SEGMENT_CATEGORY_KEY, _category);
            }
        }
        public int TimeStamp
        {
            get
            {
                return this._timeStamp;
            }

            set
            {
                _timeStamp = value;
                this.SetSegmentWithName(QBDAnalyticsEvent.PROP_TIMESTAMP, this._timeStamp);
            }
        }
        /// <summary>
        /// Assigning a dictionary replaces the old one and drops values copied in earlier by the
        /// Action, Category and TimeStamp setters. Assigning null makes those setters and
        /// SetSegmentWithName throw, and makes GetDictionary leave out the segments entry.
        /// </summary>
        public Dictionary<string, object> Segments
        {
            get
            {
                return this._segments;
            }

            set
            {
                _segments = value;
            }
        }

        // Constructor
        public QBAnalyticsEvent()
        {
            _segments = new Dictionary<string, object>();
        }

        //Public Methods
        public void SetSegmentWithName(string key, object value)
        {
            // The indexer overwrites an existing key instead of throwing, so the last value set
            // wins.
            _segments[key] = value;
        }

        public object GetSegmentWithName(string key)
        {
            if (_segments.ContainsKey(key))
            {
                return _segments[key];
            }
            
            return null;
        }

        /// <summary>
        /// Copies each entry over the current segments, so incoming values win on key clashes. A
        /// null argument throws.
        /// </summary>
        public void AddSegments(Dictionary<string, object> dictSegments)
        {
            foreach (string key in dictSegments.Keys)
            {
                _segments[key] = dictSegments[key];
            }
        }

        /// <summary>
        /// Builds a new top-level dictionary but nests the live segments object by reference. An
        /// empty action or category, or a timestamp of 0, is left out.
        /// </summary>
        public Dictionary<string, object> GetDictionary()
        {
            Dictionary<string, object> dictTrackEvent = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(_action))
            {
                dictTrackEvent.Add(QBDAnalyticsEvent.SEGMENT_ACTION_KEY, _action);
            }

            if (!string.IsNullOrEmpty(_category))
            {
                dictTrackEvent.Add(QBDAnalyticsEvent.SEGMENT_CATEGORY_KEY, _category);
            }

            if (_timeStamp != 0)
            {
                dictTrackEvent.Add(QBDAnalyticsEvent.PROP_TIMESTAMP, _timeStamp);
            }

            if (_segments != null)
            {
                dictTrackEvent.Add(QBDAnalyticsEvent.SEGMENT_SEGMENT, _segments);
            }

            return dictTrackEvent;
        }    }
}
