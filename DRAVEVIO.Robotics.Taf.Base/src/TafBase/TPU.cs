using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics
{
	/// <summary>
	/// The teach pendant unit. Reset restarts the device through the keypad driver.
	/// </summary>
	public sealed class TPU
	{
		[DllImport("KetopAPI.dll", EntryPoint = "KtpAPIInit")]
		private static extern byte KtpAPIInit();

		[DllImport("KetopAPI.dll", EntryPoint = "KtpReset")]
		private static extern byte KtpReset();

		private TPU()
		{
		}

		public static void Reset()
		{
			KtpAPIInit();
			KtpReset();
		}
	}
}
