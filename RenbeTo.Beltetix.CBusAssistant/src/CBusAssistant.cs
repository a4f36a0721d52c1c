/*
 * Decides where CBus components may be dragged and dropped in the topology tree, and whether each
 * CBus master's modules stay within its limits. Breaches are reported to the message window, and a
 * refusal is made by throwing. A single shared instance is set up by the first Init and torn down
 * once Term has matched every Init; every check uses the XPath access, device state and culture it
 * keeps. CheckDrag rules on places by protocol and communication-entity type, while CheckDrop and
 * CheckAll sum module counts and in/out lengths per master through CheckMaster.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using RenbeTo.Beltetix.Logging;
using RenbeTo.Beltetix.Misc;
using TopologyLib;
using TOPOLOGYXPATHLib;

namespace RenbeTo.Beltetix.CBus.Assistant
{
	/// <summary>
	/// Checks the topology of a CBus master and its modules for the bus configurator. A CBus
	/// master holds its modules as child components. It carries up to CBUS:MaxModules modules,
	/// and their CBUS:InLength and CBUS:OutLength (bytes) must fit into the master's
	/// CBUS:MaxInLength and CBUS:MaxOutLength. Modules that are not inserted do not count. A
	/// refusal is signalled by throwing; messages go to the message window.
	/// </summary>
	internal class CBusAssistant
	{
		/// <summary>
		/// Protocol values that mark the folder of unconnected components and the project root;
		/// they are compared with the protocol attribute read by GetProtocol.
		/// </summary>
		internal const string unconnected = "__UNCONNECTED__";
		internal const string project = "__PROJECT__";
		internal const string cbusProtocol = "CBUS";
		internal const string master = "MASTER";
		internal const string slave = "SLAVE";

		private const string BusConfigWindow = "Busconfiguration";
		private const string ErrorWindow = "Errors";
		private const string cePath = "/deviceInfo/device/DeviceManagerObject/communicationEntity";

		/// <summary>
		/// Of these, only CheckAllCompile sends messages to the configurable error window; every
		/// other kind goes to the bus configuration window.
		/// </summary>
		internal enum ActionType { Insert, Move, Replace, Delete, CheckAllCompile, CheckAllLoadProject };

		/// <summary>
		/// Marked volatile so that the read outside the lock in Instance sees a fully constructed
		/// object.
		/// </summary>
		private static volatile CBusAssistant instance = null;
		private static object lockObject = new object();

		/// <summary>
		/// Counts Init calls not yet matched by Term: setup happens only when it reaches 1,
		/// teardown only when it falls back to 0.
		/// </summary>
		private int nInitCalls;
		private Topology m_Topology;
		private XPath xPathClass;
		private DeviceStateLib.DeviceState deviceState;
		private IAXLogger logger;
		private ResourceManager resourceManager;
		private CultureInfo cultureInfo;
		/// <summary>
		/// Window for compile-check messages; the four-argument CheckAll overwrites it, and the
		/// value stays for all later checks.
		/// </summary>
		private string checkAllErrorWindow = BusConfigWindow;

		internal static CBusAssistant Instance
		{
			get
			{
				// The outer test skips the lock once the instance exists; the inner test stops two
				// threads that both passed it from each constructing one.
				if (instance == null)
				{
					lock (lockObject)
					{
						if (instance == null)
						{
							instance = new CBusAssistant();
						}
					}
				}
				return instance;
			}
		}

		private CBusAssistant()
		{
			logger = LoggerFactory.GetLogger("CBusAssistant");
		}

		internal void Init(object pdispTopology, object pdispLayer)
		{
			try
			{
				nInitCalls++;
				if (nInitCalls > 1)
				{
					return;
				}
				m_Topology = pdispTopology as Topology;
				xPathClass = new XPathClass();
				xPathClass.Init(m_Topology);
				deviceState = new DeviceStateLib.DeviceStateClass();
				deviceState.Init(m_Topology);
				// Removing before adding keeps the handler from being attached twice. The direct
				// call after it sets the culture for the current language before any event
				// arrives.
				m_Topology.LanguageChanged -= topology_LanguageChanged;
				m_Topology.LanguageChanged += topology_LanguageChanged;
				topology_LanguageChanged(m_Topology.GetLanguage());
			}
			catch (Exception e)
			{
				logger.Error(e);
			}
		}

		internal void Term()
		{
			nInitCalls--;
			// Teardown runs only when every Init has been matched; the null test skips it when no
			// topology was stored.
			if (nInitCalls == 0 && m_Topology != null)
			{
				m_Topology.LanguageChanged -= topology_LanguageChanged;
				deviceState.Terminate();
				m_Topology = null;
				xPathClass = null;
			}
		}

		internal void NewProjectCreated()
		{
		}

		/// <summary>
		/// Checks one CBus master, or every CBus master of the project, and throws when a check
		/// fails. Every failure is written; the result follows all masters.
		/// </summary>
		internal void CheckAll(out string pbstrErrMsg, IComponent3 piCompRoot, out ICharacteristic3 piCharErr1, out ICharacteristic3 piCharErr2, out string UUIDOfErrorDB)
		{
			pbstrErrMsg = null;
			piCharErr1 = null;
			piCharErr2 = null;
			UUIDOfErrorDB = null;

			bool bSucceeded = true;
			List<IComponent3> masters = new List<IComponent3>();
			ActionType actionType = ActionType.CheckAllCompile;
			// A master root is checked alone as a compile check, and a project root has all its
			// masters collected as a project-load check. Any other root leaves the list empty and
			// passes.
			if (IsMaster(piCompRoot))
			{
				masters.Add(piCompRoot);
			}
			else if (GetProtocol(piCompRoot) == project)
			{
				actionType = ActionType.CheckAllLoadProject;
				GetMasters(piCompRoot, masters);
			}
			foreach (IComponent3 compMaster in masters)
			{
				// &= still evaluates CheckMaster after a failure, so the breaches of every master
				// are written before the single throw.
				bSucceeded &= CheckMaster(compMaster, null, actionType);
			}
			if (!bSucceeded)
			{
				throw new Exception();
			}
		}

		internal void CheckAll(IComponent3 piComp, string StatusWindow, string ErrorWindow, string WarningWindow)
		{
			checkAllErrorWindow = ErrorWindow;
			string errMsg, uuid;
			ICharacteristic3 err1, err2;
			// The out results are discarded; an exception from the other overload passes straight
			// to the caller.
			CheckAll(out errMsg, piComp, out err1, out err2, out uuid);
		}

		/// <summary>
		/// A CBus module may go below a CBus master or beside a module below one; any CBus
		/// component may go into the unconnected folder. Everything else is refused, as is a
		/// move onto itself.
		/// </summary>
		internal void CheckDrag(out string errMsg, IComponent3 compRoot, IComponent3 compAction, IComponent3 compDest, int asChild, out string UUIDOfErrorDB, ActionType actionType)
		{
			errMsg = "";
			UUIDOfErrorDB = "";
			if (actionType == ActionType.Move && compAction.GetBaseInterface().GetID() == compDest.GetBaseInterface().GetID())
			{
				throw new Exception();
			}
			if (GetProtocol(compAction) != cbusProtocol)
			{
				throw new Exception();
			}
			// asChild 1 means into compDest and 0 means beside it. The unconnected folder takes
			// any CBus component either way, masters included.
			if (asChild == 1 && GetProtocol(compDest) == unconnected)
			{
				return;
			}
			IComponent3 destParent = compDest.GetParentComponent();
			if (asChild == 0 && destParent != null && GetProtocol(destParent) == unconnected)
			{
				return;
			}
			// Outside that folder only a slave may be placed, and only where TargetMaster finds a
			// master; a master dropped anywhere else ends in the throw below.
			if (GetCEType(compAction) == slave && TargetMaster(compDest, asChild) != null)
			{
				return;
			}
			throw new Exception();
		}

		/// <summary>
		/// Refuses a drop that would overload the target master; a move within the same master
		/// does not add a module.
		/// </summary>
		internal void CheckDrop(out string errMsg, IComponent3 compRoot, IComponent3 compAction, IComponent3 compDest, int asChild, out string UUIDOfErrorDB, ActionType actionType)
		{
			errMsg = "";
			UUIDOfErrorDB = "";
			// No target master means a place such as the unconnected folder, where there is
			// nothing to count.
			IComponent3 compMaster = TargetMaster(compDest, asChild);
			if (compMaster == null)
			{
				return;
			}
			IComponent3 parent = compAction.GetParentComponent();
			// A module moved within its own master is already among its children, so adding it
			// again would count it twice. For example, with MaxModules 4 and four modules,
			// reordering one counts 4, not 5.
			bool sameMaster = actionType == ActionType.Move && parent != null && parent.GetBaseInterface().GetID() == compMaster.GetBaseInterface().GetID();
			// Insert is passed for every drop, so messages go to the bus configuration window as
			// instant errors.
			if (!CheckMaster(compMaster, sameMaster ? null : compAction, ActionType.Insert))
			{
				throw new Exception();
			}
		}

		/// <summary>
		/// Deletes, property changes, connections, disconnections and new devices are accepted:
		/// these methods only clear the out parameters and never throw.
		/// </summary>
		internal void CheckDelete(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piComp, out string UUIDOfErrorDB)
		{
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";
		}

		internal void CheckPropertyChange(out string pbstrErrMsg, IComponent3 piCompRoot, ISimpleData3 pData, object vValue, out string UUIDOfErrorDB)
		{
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";
		}

		internal void CheckConnect(out string pbstrErrMsg, IComponent3 piCompRoot, ICharacteristic3 piCharConn1, ICharacteristic3 piCharConn2, out string UUIDOfErrorDB)
		{
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";
		}

		internal void CheckDisconnect(out string pbstrErrMsg, IComponent3 piCompRoot, ICharacteristic3 piCharConn1, ICharacteristic3 piCharConn2, out string UUIDOfErrorDB)
		{
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";
		}

		internal void CheckNewDevice(out string pbstrErrMsg, IComponent3 piComponent3, out string UUIDOfErrorDB)
		{
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";
		}

		/// <summary>
		/// The master that a component dropped at compDest would belong to, or null.
		/// </summary>
		private IComponent3 TargetMaster(IComponent3 compDest, int asChild)
		{
			if (asChild == 1)
			{
				return IsMaster(compDest) ? compDest : null;
			}
			IComponent3 parent = compDest.GetParentComponent();
			// Beside a component, that component must itself be a CBus slave directly under a
			// master, and that master is the target.
			return GetProtocol(compDest) == cbusProtocol && GetCEType(compDest) == slave && parent != null && IsMaster(parent) ? parent : null;
		}

		/// <summary>
		/// Counts the inserted modules of the master, plus compExtra if given, against the
		/// master's limits and writes a message for each limit exceeded.
		/// </summary>
		private bool CheckMaster(IComponent3 compMaster, IComponent3 compExtra, ActionType actionType)
		{
			List<IComponent3> modules = new List<IComponent3>();
			int i = 1;
			// GetComponent takes i by reference, and the loop depends on that call moving i on; it
			// ends when i passes the child count or drops to 0 or below.
			while (i <= compMaster.GetComponentCount() && i > 0)
			{
				IComponent3 comp = compMaster.GetComponent(ref i);
				// A child whose local STATE_DEVICE_INSERT state is 1 is left out; any other value
				// counts it.
				if (deviceState.GetLocalState(comp, DeviceStateLib.StateClass.STATE_DEVICE_INSERT, comp.GetBaseInterface().GetID()) != 1)
				{
					modules.Add(comp);
				}
			}
			if (compExtra != null)
			{
				modules.Add(compExtra);
			}

			// Example: with MaxInLength 8, modules with InLength 4 and 3 give 7. Dropping one more
			// with InLength 2 gives 9, so errorMaxInLength is written and the drop is refused.
			int inLength = 0, outLength = 0;
			foreach (IComponent3 module in modules)
			{
				inLength += GetCfgInt(module, "CBUS:InLength");
				outLength += GetCfgInt(module, "CBUS:OutLength");
			}

			string name = ((ISimpleData3)compMaster.GetCharacteristicInterface().GetCharacteristicByKey("@name")).GetData().ToString();
			bool bSucceeded = true;
			// Each of the three limits is checked and reported on its own, so one call can write
			// up to three messages.
			if (modules.Count > GetCfgInt(compMaster, "CBUS:MaxModules"))
			{
				WriteMessage(String.Format(GetText("errorMaxModules"), name, modules.Count, GetCfgInt(compMaster, "CBUS:MaxModules")), actionType);
				bSucceeded = false;
			}
			if (inLength > GetCfgInt(compMaster, "CBUS:MaxInLength"))
			{
				WriteMessage(String.Format(GetText("errorMaxInLength"), name, inLength, GetCfgInt(compMaster, "CBUS:MaxInLength")), actionType);
				bSucceeded = false;
			}
			if (outLength > GetCfgInt(compMaster, "CBUS:MaxOutLength"))
			{
				WriteMessage(String.Format(GetText("errorMaxOutLength"), name, outLength, GetCfgInt(compMaster, "CBUS:MaxOutLength")), actionType);
				bSucceeded = false;
			}
			return bSucceeded;
		}

		private void GetMasters(IComponent3 comp, List<IComponent3> listMasters)
		{
			if (IsMaster(comp))
			{
				listMasters.Add(comp);
			}
			// The unconnected folder is not descended into, so masters placed there are never
			// checked by a project-wide CheckAll.
			if (GetProtocol(comp) == unconnected)
			{
				return;
			}
			int i = 1;
			while (i <= comp.GetComponentCount() && i > 0)
			{
				GetMasters(comp.GetComponent(ref i), listMasters);
			}
		}

		private bool IsMaster(IComponent3 comp)
		{
			return GetProtocol(comp) == cbusProtocol && GetCEType(comp) == master;
		}

		private string GetProtocol(IComponent3 comp)
		{
			string protocol;
			AgeTopologyHelper.GetStringAttribute(comp, "root", cePath + "/@protocol", xPathClass, out protocol);
			return protocol;
		}

		private string GetCEType(IComponent3 comp)
		{
			string type;
			AgeTopologyHelper.GetStringAttribute(comp, "root", cePath + "/@communicationEntityType", xPathClass, out type);
			return type;
		}

		private int GetCfgInt(IComponent3 comp, string cfgItemType)
		{
			int value;
			// The item type is placed in the XPath predicate to select the dedicatedCfgItem of
			// that type, for example CBUS:MaxModules.
			AgeTopologyHelper.GetIntAttribute(comp, "root", cePath + "/cfgItemList/dedicatedCfgItem[@dedicatedCfgItemType='" + cfgItemType + "']", xPathClass, out value);
			return value;
		}

		private void topology_LanguageChanged(int lLCID)
		{
			cultureInfo = new CultureInfo(UILanguages.Instance.GetCultureName(UILanguages.Instance.GetLanguageByLocaleID(lLCID)));
		}

		private string GetText(string textID)
		{
			// Created on first use. Until the language handler has run, cultureInfo is null, and
			// ResourceManager.GetString then uses the current UI culture.
			if (resourceManager == null)
			{
				resourceManager = new ResourceManager("RenbeTo.Beltetix.CBus.Assistant.StringTable", GetType().Assembly);
			}
			return resourceManager.GetString(textID, cultureInfo);
		}

		/// <summary>
		/// Compile checks go to the configured error window, all others to the bus configuration.
		/// </summary>
		private void WriteMessage(string text, ActionType actionType)
		{
			MWTMESSAGEOUTPUTLib.IWriteMessage writer = new MWTMESSAGEOUTPUTLib.MWTMessageWriterClass();
			MWTMESSAGEOUTPUTLib.IMessage message = writer.NewEntry();
			message.MessageText = text;
			if (actionType == ActionType.CheckAllCompile)
			{
				// A null or empty window falls back to the ErrorWindow constant.
				message.OutputWindow = String.IsNullOrEmpty(checkAllErrorWindow) ? ErrorWindow : checkAllErrorWindow;
				message.Severity = (int)MWTMESSAGEOUTPUTLib.MwtSeverity.mwtSevError;
			}
			else
			{
				message.OutputWindow = BusConfigWindow;
				message.Severity = (int)MWTMESSAGEOUTPUTLib.MwtSeverity.mwtSevErrorInstant;
			}
			message.HelpFile = "";
			message.ActivateWindow = true;
			message.Submit();
		}
	}
}
