using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Example;

// The observer and the native side hold static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Payment.Tests
{
    /// <summary>
    /// Starts the plugin as the example does and collects the lines its listener prints.
    /// </summary>
    public abstract class HostTest
    {
        private readonly List<string> lines = new List<string>();

        protected Listener Listener { get; private set; }

        protected void Start(RuntimePlatform platform)
        {
            Listener = Host.Start(platform);
            Listener.Print = lines.Add;
        }

        protected string[] Take()
        {
            string[] taken = lines.ToArray();
            lines.Clear();
            return taken;
        }
    }
}
