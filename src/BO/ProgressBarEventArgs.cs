using System;

namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// Event data for progress bar updates.
    /// </summary>
    public class ProgressBarEventArgs : EventArgs
	{
    	int _min = 0;
        int _max = 0;
        int _current = 0;

        /// <summary>
        /// All three values start at 0, so the bar has no range until Max is set.
        /// </summary>
        public ProgressBarEventArgs()
		{
            _min = 0;
            _max = 0;
            _current = 0;
		}

        /// <summary>
        /// Gets or sets the min.
        /// </summary>
        /// <value>The min.</value>
        public int Min
        {
            get { return _min; }
            set { _min = value; }
        }

        /// <summary>
        /// Gets or sets the max.
        /// </summary>
        /// <value>The max.</value>
        public int Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>The current.</value>
        public int Current
        {
            get { return _current; }
            set { _current = value; }
        }
	}
}
