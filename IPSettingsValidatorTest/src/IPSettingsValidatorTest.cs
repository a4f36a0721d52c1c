/*
 * Unit test that drives ValidatorClass with dotted-quad address, mask and gateway strings and
 * checks that each call returns the expected IPSettingsError. A single test method runs every case
 * in order against one instance. It starts with accepted host and mask pairs, then malformed or
 * rejected masks and addresses, then network and broadcast addresses. It ends with
 * ValidateWithGateway cases for gateways inside the subnet, outside it, or on its network or
 * broadcast address. Since all cases share one method, the first failing assertion stops the rest
 * from running.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RenbeTo.Beltetix.IP;

namespace IPSettingsValidator.Test
{
    /// <summary>
    ///Dies ist eine Testklasse für IPSettingsValidatorTest und soll
    ///alle IPSettingsValidatorTest Komponententests enthalten.
    ///</summary>
    [TestClass()]
    public class IPSettingsValidatorTest
    {
        /// <summary>
        /// Backing field for TestContext, which MSTest assigns before the test runs; the test
        /// method itself never reads it.
        /// </summary>
        private TestContext testContextInstance;

        /// <summary>
        ///Ruft den Testkontext auf, der Informationen
        ///über den aktuellen Testlauf bereitstellt und ihm diese auch zur Verfügung stellt.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }

        /// <summary>
        ///Eine Testmethode.
        ///</summary>
        [TestMethod()]
        public void TestMethod1()
        {

            // Each check compares with == inside Assert.IsTrue, so a failure reports only false,
            // not the error value that was actually returned.
            ValidatorClass target = new ValidatorClass();

            // same ip net
            Assert.IsTrue(target.Validate("1.0.0.1", "255.0.0.0") == IPSettingsError.None);
            Assert.IsTrue(target.Validate("127.0.0.1", "255.0.0.0") == IPSettingsError.None);

            Assert.IsTrue(target.Validate("128.0.0.1", "255.255.0.0") == IPSettingsError.None); // class B network
            Assert.IsTrue(target.Validate("172.16.33.2", "255.255.0.0") == IPSettingsError.None); // class B network

            Assert.IsTrue(target.Validate("192.168.0.1", "255.255.255.0") == IPSettingsError.None); // class C network

            Assert.IsTrue(target.Validate("223.255.255.254", "255.255.255.0") == IPSettingsError.None); // class C
            Assert.IsTrue(target.Validate("223.255.255.254", "255.0.0.0") == IPSettingsError.None); // class C
            Assert.IsTrue(target.Validate("223.255.255.254", "255.0.0.0") == IPSettingsError.None); // class C
            
            Assert.IsTrue(target.Validate("15.0.0.1", "248.0.0.0") == IPSettingsError.None);
            Assert.IsTrue(target.Validate("10.0.0.1", "255.128.0.0") == IPSettingsError.None);
            Assert.IsTrue(target.Validate("10.0.0.1", "255.255.255.252") == IPSettingsError.None);
            
            // subnetmask errors
            Assert.IsTrue(target.Validate("15.0.0.1", "240.0.0.0") == IPSettingsError.InvalidSubnetSubnetMask); // 240.0.0.0: 11110000 00000000 00000000 00000000
            Assert.IsTrue(target.Validate("15.0.0.1", "240.0.0.1a") == IPSettingsError.InvalidSubnetSubnetMask);
            Assert.IsTrue(target.Validate("15.0.0.1", "asdf") == IPSettingsError.InvalidSubnetSubnetMask);

            // IP Adress errors
            Assert.IsTrue(target.Validate("15.0.0.256", "240.0.0.0") == IPSettingsError.InvalidIPAddress);
            Assert.IsTrue(target.Validate("aasdfsdf", "240.0.0.0") == IPSettingsError.InvalidIPAddress);

            Assert.IsTrue(target.Validate("10.0.0.1", "0.0.0.0") == IPSettingsError.InvalidSubnetSubnetMask); // byte value 0 always invalid
            Assert.IsTrue(target.Validate("10.0.0.1", "255.255.255.255") == IPSettingsError.InvalidSubnetSubnetMask); // byte value 255 always invalid
            
            Assert.IsTrue(target.Validate("15.0.0.1", "240.0.0.0") == IPSettingsError.InvalidSubnetSubnetMask);
            Assert.IsTrue(target.Validate("240.0.0.1", "255.0.0.0") == IPSettingsError.InvalidIPAddressA);
            
            Assert.IsTrue(target.Validate("0.0.0.1", "255.0.0.0") == IPSettingsError.InvalidIPAddressA);
            Assert.IsTrue(target.Validate("0.0.0.0", "255.0.0.0") == IPSettingsError.InvalidIPAddressA);

            Assert.IsTrue(target.Validate("1.0.0.0", "0.0.0.0") == IPSettingsError.InvalidSubnetSubnetMask);

            Assert.IsTrue(target.Validate("8.0.0.0", "248.0.0.0") == IPSettingsError.InvalidIPAddressSubnetReserved);
            Assert.IsTrue(target.Validate("15.255.255.255", "248.0.0.0") == IPSettingsError.InvalidIPAddressSubnetBroadcast);
                        
            Assert.IsTrue(target.Validate("192.168.0.0", "255.255.0.0") == IPSettingsError.InvalidIPAddressSubnetReserved);
            Assert.IsTrue(target.Validate("192.168.255.255", "255.255.0.0") == IPSettingsError.InvalidIPAddressSubnetBroadcast);
                        
            // IP Addresses with gateway


            Assert.IsTrue(target.ValidateWithGateway("8.0.0.1", "248.0.0.0", "15.0.0.1") == IPSettingsError.None);
            Assert.IsTrue(target.ValidateWithGateway("8.0.0.1", "248.0.0.0", "16.0.0.1") == IPSettingsError.GatewayNotInSubnetRange);

            Assert.IsTrue(target.ValidateWithGateway("10.0.0.2", "255.0.0.0", "10.0.0.1") == IPSettingsError.None);
            Assert.IsTrue(target.ValidateWithGateway("10.0.0.2", "255.0.0.0", "11.0.0.1") == IPSettingsError.GatewayNotInSubnetRange);

            Assert.IsTrue(target.ValidateWithGateway("10.0.0.2", "255.0.0.0", "asdf") == IPSettingsError.InvalidGatewayGatewayAddress);

            Assert.IsTrue(target.ValidateWithGateway("10.0.0.2", "255.0.0.0", "0.168.1.1") == IPSettingsError.InvalidGatewayGatewayAddressA);

            Assert.IsTrue(target.ValidateWithGateway("10.0.0.2", "255.0.0.0", "10.255.255.255") == IPSettingsError.InvalidGatewayGatewayAddressBroadcast);

            Assert.IsTrue(target.ValidateWithGateway("10.0.0.2", "255.0.0.0", "10.0.0.0") == IPSettingsError.InvalidGatewayGatewayAddressReserved);
        }
    }
}
