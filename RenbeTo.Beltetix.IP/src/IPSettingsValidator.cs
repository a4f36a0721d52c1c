using System;

namespace RenbeTo.Beltetix.IP
{
	/// <summary>
	/// Checks an IPv4 address, its subnet mask and an optional gateway. The first error found is
	/// kept in Error: the address is checked before the mask, and both before the gateway.
	/// </summary>
	public class IPSettingsValidator
	{
		/// <summary>
		/// The address classes a caller may ask for.
		/// </summary>
		public enum IP_NETWORK_CLASS
		{
			ANY
		}

		/// <summary>
		/// The inner error codes; the gateway reuses the IP_* codes, told apart by isGatewayError.
		/// </summary>
		public enum IP_SETTINGS_ERROR
		{
			NONE,
			IP_INVALID_SYNTAX,
			IP_WRONG_CLASS,
			IP_IS_NETWORK,
			IP_IS_BROADCAST,
			MASK_INVALID_SYNTAX,
			MASK_IS_NETWORK,
			MASK_IN_OTHER_SUBNET
		}

		private IP_SETTINGS_ERROR error = IP_SETTINGS_ERROR.NONE;

		/// <summary>
		/// The error of the last validation.
		/// </summary>
		public IP_SETTINGS_ERROR Error
		{
			get { return error; }
		}

		/// <summary>
		/// Validates an address and its mask. Returns true if both are valid.
		/// </summary>
		public bool Validate(string ipAddress, string subnetMask, IP_NETWORK_CLASS networkClass, bool isGateway)
		{
			uint ip, mask;
			error = CheckAddressAndMask(ipAddress, subnetMask, out ip, out mask);
			return error == IP_SETTINGS_ERROR.NONE;
		}

		/// <summary>
		/// Validates an address, its mask and a gateway, which may be empty. Returns true if all are
		/// valid; isGatewayError tells whether an IP_* error belongs to the gateway.
		/// </summary>
		public bool Validate(string ipAddress, string subnetMask, string gateway, IP_NETWORK_CLASS networkClass, out bool isGatewayError)
		{
			uint ip, mask, gw;
			isGatewayError = false;
			error = CheckAddressAndMask(ipAddress, subnetMask, out ip, out mask);
			if (error == IP_SETTINGS_ERROR.NONE && gateway != null && gateway.Length > 0)
			{
				isGatewayError = true;
				if (!TryParse(gateway, out gw))
					error = IP_SETTINGS_ERROR.IP_INVALID_SYNTAX;
				else if (!IsUsableClass(gw))
					error = IP_SETTINGS_ERROR.IP_WRONG_CLASS;
				else if ((gw & mask) != (ip & mask))
					error = IP_SETTINGS_ERROR.MASK_IN_OTHER_SUBNET;
				else
					error = CheckHostPart(gw, mask);
				isGatewayError = error != IP_SETTINGS_ERROR.NONE;
			}
			return error == IP_SETTINGS_ERROR.NONE;
		}

		private static IP_SETTINGS_ERROR CheckAddressAndMask(string ipAddress, string subnetMask, out uint ip, out uint mask)
		{
			mask = 0;
			if (!TryParse(ipAddress, out ip))
				return IP_SETTINGS_ERROR.IP_INVALID_SYNTAX;
			if (!IsUsableClass(ip))
				return IP_SETTINGS_ERROR.IP_WRONG_CLASS;
			// A mask is a run of ones followed by zeros, neither all zeros nor all ones, and it
			// must leave a network number other than 0 in the address.
			if (!TryParse(subnetMask, out mask) || mask == 0 || mask == uint.MaxValue
				|| ((~mask + 1) & ~mask) != 0 || (ip & mask) == 0)
				return IP_SETTINGS_ERROR.MASK_INVALID_SYNTAX;
			return CheckHostPart(ip, mask);
		}

		// The host part may be neither all zeros (the network) nor all ones (the broadcast).
		private static IP_SETTINGS_ERROR CheckHostPart(uint address, uint mask)
		{
			if ((address & ~mask) == 0)
				return IP_SETTINGS_ERROR.IP_IS_NETWORK;
			if ((address & ~mask) == ~mask)
				return IP_SETTINGS_ERROR.IP_IS_BROADCAST;
			return IP_SETTINGS_ERROR.NONE;
		}

		// Classes A, B and C (first byte 1-223) are usable; 0, multicast and reserved are not.
		private static bool IsUsableClass(uint address)
		{
			uint first = address >> 24;
			return first >= 1 && first <= 223;
		}

		private static bool TryParse(string text, out uint address)
		{
			address = 0;
			string[] parts = (text ?? string.Empty).Split('.');
			if (parts.Length != 4)
				return false;
			foreach (string part in parts)
			{
				if (part.Length == 0 || part.Length > 3)
					return false;
				foreach (char c in part)
				{
					if (c < '0' || c > '9')
						return false;
				}
				uint value = uint.Parse(part);
				if (value > 255)
					return false;
				address = (address << 8) | value;
			}
			return true;
		}
	}
}
