using System;
using System.Collections.Generic;
using System.Threading;

namespace Intuit.FenriVex.QBOWinClient.Common.Utility
{
    /// <summary>
    /// A lock per key string, shared by every StringLock in the process: AcquireLock blocks
    /// while another thread holds the same key, and disposing the result releases it.
    /// </summary>
    public class StringLock
    {
        private class KeyLock
        {
            public int Users;
        }

        private static readonly Dictionary<string, KeyLock> locks = new Dictionary<string, KeyLock>();

        public IDisposable AcquireLock(string key)
        {
            KeyLock keyLock;
            lock (locks)
            {
                if (!locks.TryGetValue(key, out keyLock))
                {
                    keyLock = new KeyLock();
                    locks.Add(key, keyLock);
                }
                keyLock.Users++;
            }

            Monitor.Enter(keyLock);
            return new Releaser(key, keyLock);
        }

        private class Releaser : IDisposable
        {
            private readonly string key;
            private readonly KeyLock keyLock;

            public Releaser(string key, KeyLock keyLock)
            {
                this.key = key;
                this.keyLock = keyLock;
            }

            public void Dispose()
            {
                Monitor.Exit(keyLock);
                lock (locks)
                {
                    // The entry goes once nobody holds or waits for the key.
                    if (--keyLock.Users == 0)
                    {
                        locks.Remove(key);
                    }
                }
            }
        }
    }
}
