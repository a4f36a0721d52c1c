using System;

namespace DRAVEVIO.Robotics.Tps
{
	/// <summary>
	/// The user to log on, sent as the data of the UAS "Logon" reflector message.
	/// </summary>
	public class LogonInfo
	{
		private string _user;
		private string _password;

		public LogonInfo(string user, string password)
		{
			_user = user;
			_password = password;
		}

		public string User
		{
			get { return _user; }
		}

		public string Password
		{
			get { return _password; }
		}
	}
}
