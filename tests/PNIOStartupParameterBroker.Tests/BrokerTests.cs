/*
 * Tests a compile step that adds startup parameters to the controller's IO configuration. Each
 * call reopens the topology, compiles into a new builder and reads back only the parameter block
 * of one device.
 */
using System;
using System.IO;
using FieldbusTests;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MSXML2;
using PNIOCONFIGBUILDERLib;

namespace PNIOStartupParameterBroker.Tests
{
    [TestClass]
    public class BrokerTests
    {
        /// <summary>
        /// Replacements come as old and new text pairs. The XPath picks the AR whose device
        /// parameters carry this station name. If no AR matches, reading .xml of the null node
        /// throws.
        /// </summary>
        static string ARParas(string device, params string[] replacements)
        {
            Topo.Open("pnio.xml", replacements);
            PNIOConfigBuilderImplClass builder = new PNIOConfigBuilderImplClass(Path.Combine(Topo.Data, "pnio-config.xml"));
            BrokerImpl broker = new BrokerImpl();
            broker.AdviseCompilationBuilder(builder);
            object errors;
            // The errors object is ignored; only the builder's XML is checked.
            broker.Compile(null, Topo.C("Controller"), null, out errors);
            IXMLDOMElement root = ((IXMLDOMDocument2)builder.GetPNIOXMLObj()).documentElement;
            return root.selectSingleNode("ARs/AR[DevParas/DevPara/@StatN='" + device + "']/ARParas").xml;
        }

        [TestMethod]
        public void CompileAddsTheStartupParameterToTheMatchingDeviceOnly()
        {
            Assert.AreEqual("<ARParas><ARPara SlNr=\"1\" SSlNr=\"1\" Idx=\"14\" ParaLen=\"2\"><Para>0102</Para></ARPara></ARParas>", ARParas("bk-1"));
            Assert.AreEqual("<ARParas />", ARParas("drive-1"));
        }

        [TestMethod]
        public void ParametersGoToTheStandbyOfARedundantControllerAndNeedTheIPAddressToMatch()
        {
            // Making the controller redundant is expected to move the parameter to subslot 2.
            StringAssert.Contains(ARParas("bk-1", ">SINGLE<", ">REDUNDANT<"), "SSlNr=\"2\"");
            // Changing the address from .21 to .29 means the device no longer matches, so it gets
            // an empty element.
            Assert.AreEqual("<ARParas />", ARParas("bk-1", ">127.0.0.21<", ">127.0.0.29<"));
        }
    }
}
