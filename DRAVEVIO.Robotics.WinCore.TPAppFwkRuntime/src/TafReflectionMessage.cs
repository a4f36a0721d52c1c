/*
 * Carries one reflected notification: a category string, message text, an optional sender and a
 * settable data object, passed as the argument of TafReflectorEventHandler.
 */
using System;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime
{
	public delegate void TafReflectorEventHandler(object sender, TafReflectionMessage message);

	public class TafReflectionMessage : System.EventArgs
	{
		private string _category = string.Empty;
		private string _message = string.Empty;
		/// <summary>
		/// Both constructors overwrite this default; the two-argument one leaves Sender null.
		/// </summary>
		private object _sender = string.Empty;

		public string Category
		{
			get
			{
				return _category;
			}
		}

		public string Message
		{
			set
			{
				_message = value;
			}
			get
			{
				return _message;
			}
		}

		public object Sender
		{
			get
			{
				return _sender;
			}
		}

		private object _data;

		public object Data
		{
			get
			{
				return _data;
			}
			set
			{
				_data = value;
			}
		}

		public TafReflectionMessage(string category, string message)
		{
			// Data starts as a fresh empty object, so it is non-null until a caller replaces it.
			_data = new object();

			_category = category;
			_message = message;
			_sender = null;
		}

		public TafReflectionMessage(string category, string message, object sender)
		{
			_data = new object();

			_category = category;
			_message = message;
			_sender = sender;
		}
	}
}
