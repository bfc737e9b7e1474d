using System;

namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// Event data for status updates.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        string _message = string.Empty;
    	int _min = 0;
        int _max = 0;
        int _current = 0;
        /// <summary>
        /// A handler can set Cancel so the raiser can see that a stop was asked for.
        /// </summary>
        bool _cancel = false;
        bool _complete = false;
        bool _error = false;

        /// <summary>
        /// Result holds whatever the raiser attaches. Its type is not fixed.
        /// </summary>
        object _result = null;
		/// <summary>
		/// The constructor resets the same defaults that the field initialisers already set.
		/// </summary>
		public StatusEventArgs()
		{
            _cancel = false;
            _error = false;
            _complete = false;
            _min = 0;
            _max = 0;
            _current = 0;
            _message = string.Empty;
            _result = null;
		}

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StatusEventArgs"/> is cancel.
        /// </summary>
        /// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StatusEventArgs"/> is complete.
        /// </summary>
        /// <value><c>true</c> if complete; otherwise, <c>false</c>.</value>
        public bool Complete
        {
            get { return _complete; }
            set { _complete = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StatusEventArgs"/> is error.
        /// </summary>
        /// <value><c>true</c> if error; otherwise, <c>false</c>.</value>
        public bool Error
        {
            get { return _error; }
            set { _error = value; }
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

        public object Result
        {
            get { return _result; }
            set { _result = value; }
        }
	}
}
