using System;
using System.Runtime.InteropServices;

namespace RenbeTo.Beltetix.IP
{
	/// <summary>
	/// COM hosts receive these as their implicit numbers, counted from 0, so inserting or
	/// reordering members changes the codes that hosts see.
	/// </summary>
	[Guid("C74F99FE-72E4-47D8-B965-BBB44874F3D8"), ComVisible(true)]
	public enum IPSettingsError
	{
		None,
		IPInvalidSyntax,
		IPWrongClass,
		IPIsNetworkAddress,
		IPIsBroadcastAddress,
		MaskInvalidSyntax,
		MaskIsNetworkAddress,
		GatewayInvalidSyntax,
		GatewayWrongClass,
		GatewayIsNetworkAddress,
		GatewayIsBroadcastAddress,
		GatewayInOtherSubnet,
		// The names that the test and older hosts use for the same codes.
		InvalidIPAddress = IPInvalidSyntax,
		InvalidIPAddressA = IPWrongClass,
		InvalidIPAddressSubnetReserved = IPIsNetworkAddress,
		InvalidIPAddressSubnetBroadcast = IPIsBroadcastAddress,
		InvalidSubnetSubnetMask = MaskInvalidSyntax,
		InvalidGatewayGatewayAddress = GatewayInvalidSyntax,
		InvalidGatewayGatewayAddressA = GatewayWrongClass,
		InvalidGatewayGatewayAddressReserved = GatewayIsNetworkAddress,
		InvalidGatewayGatewayAddressBroadcast = GatewayIsBroadcastAddress,
		GatewayNotInSubnetRange = GatewayInOtherSubnet
	}

	/// <summary>
	/// The COM class which exposes the IP settings validation.
	/// </summary>
	[Guid("0100FFE5-2409-43F1-8BAC-7D0643B6159E"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), ProgId("PNC.IPSettingsValidator.ValidatorClass.7")]
	public class ValidatorClass
	{
		/// <summary>
		/// COM creates the class through this public parameterless constructor.
		/// </summary>
		public ValidatorClass()
		{
		}

		/// <summary>
		/// Mapping the c# enum into a c++-like enum that is supported by COM.
		/// </summary>
		/// <param name="ipAddress">the ip address to check</param>
		/// <param name="subnetMask">the subnet mask to check</param>
		/// <returns>the error if any</returns>
		public IPSettingsError Validate(string ipAddress, string subnetMask)
		{
			// A new validator per call keeps Error from an earlier call out of this result.
			IPSettingsValidator validator = new IPSettingsValidator();
			// Any address class is accepted here.
			validator.Validate(ipAddress, subnetMask, IPSettingsValidator.IP_NETWORK_CLASS.ANY, false);

			switch (validator.Error)
			{
				case IPSettingsValidator.IP_SETTINGS_ERROR.MASK_IN_OTHER_SUBNET:
					return IPSettingsError.GatewayInOtherSubnet;
				case IPSettingsValidator.IP_SETTINGS_ERROR.IP_INVALID_SYNTAX:
					return IPSettingsError.IPInvalidSyntax;
				case IPSettingsValidator.IP_SETTINGS_ERROR.MASK_INVALID_SYNTAX:
					return IPSettingsError.MaskInvalidSyntax;
				case IPSettingsValidator.IP_SETTINGS_ERROR.IP_IS_BROADCAST:
					return IPSettingsError.IPIsBroadcastAddress;
				case IPSettingsValidator.IP_SETTINGS_ERROR.IP_IS_NETWORK:
					return IPSettingsError.IPIsNetworkAddress;
				case IPSettingsValidator.IP_SETTINGS_ERROR.MASK_IS_NETWORK:
					return IPSettingsError.MaskIsNetworkAddress;
				case IPSettingsValidator.IP_SETTINGS_ERROR.NONE:
					return IPSettingsError.None;
				case IPSettingsValidator.IP_SETTINGS_ERROR.IP_WRONG_CLASS:
					return IPSettingsError.IPWrongClass;
				// Any inner code without a case here is reported as None, so a new inner error
				// needs its own case or it reads as success.
				default:
					return IPSettingsError.None;
			}
		}

		/// <summary>
		/// Mapping the c# enum into a c++-like enum that is supported by COM.
		/// </summary>
		/// <param name="ipAddress">the ip address to check</param>
		/// <param name="subnetMask">the subnet mask to check</param>
		/// <param name="gateway">gateway may be string.empty</param>
		/// <returns>the error if any</returns>
		public IPSettingsError ValidateWithGateway(string ipAddress, string subnetMask, string gateway)
		{
			bool isGatewayError;
			IPSettingsValidator validator = new IPSettingsValidator();
			validator.Validate(ipAddress, subnetMask, gateway, IPSettingsValidator.IP_NETWORK_CLASS.ANY, out isGatewayError);

			switch (validator.Error)
			{
				// The inner MASK_IN_OTHER_SUBNET code is reported as the gateway-in-other-subnet
				// error.
				case IPSettingsValidator.IP_SETTINGS_ERROR.MASK_IN_OTHER_SUBNET:
					return IPSettingsError.GatewayInOtherSubnet;
				case IPSettingsValidator.IP_SETTINGS_ERROR.MASK_INVALID_SYNTAX:
					return IPSettingsError.MaskInvalidSyntax;
				case IPSettingsValidator.IP_SETTINGS_ERROR.MASK_IS_NETWORK:
					return IPSettingsError.MaskIsNetworkAddress;
				case IPSettingsValidator.IP_SETTINGS_ERROR.NONE:
					return IPSettingsError.None;
				case IPSettingsValidator.IP_SETTINGS_ERROR.IP_INVALID_SYNTAX:
					// The inner validator uses the same codes for the address and the gateway, and
					// isGatewayError tells which one failed. Mask codes have no gateway variant.
					if (isGatewayError)
						return IPSettingsError.GatewayInvalidSyntax;
					else return IPSettingsError.IPInvalidSyntax;
				case IPSettingsValidator.IP_SETTINGS_ERROR.IP_IS_BROADCAST:
					if (isGatewayError)
						return IPSettingsError.GatewayIsBroadcastAddress;
					else
						return IPSettingsError.IPIsBroadcastAddress;
				case IPSettingsValidator.IP_SETTINGS_ERROR.IP_IS_NETWORK:
					if (isGatewayError)
						return IPSettingsError.GatewayIsNetworkAddress;
					else
						return IPSettingsError.IPIsNetworkAddress;
				case IPSettingsValidator.IP_SETTINGS_ERROR.IP_WRONG_CLASS:
					if (isGatewayError)
						return IPSettingsError.GatewayWrongClass;
					else
						return IPSettingsError.IPWrongClass;
				// As in Validate, inner codes without a case are reported as None.
				default:
					return IPSettingsError.None;
			}
		}
	}
}
