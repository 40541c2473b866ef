using System;
using SetupCore.Interfaces;

namespace SetupCore
{
    /// <summary>
    /// Reports straight through; Get(begin, end) gives a progress whose 0-100 is reported as
    /// begin-end, so Get(10, 40) turns 50 into 25.
    /// </summary>
    public class CumulatedProgress : ICumulatedProgress
    {
        private readonly Action<int> _report;

        public CumulatedProgress(Action<int> report)
        {
            _report = report;
        }

        public void Report(int value) => _report(value);

        public IProgress<int> Get(int begin, int end)
        {
            return new CumulatedProgress(value => Report(begin + (end - begin) * value / 100));
        }
    }
}
