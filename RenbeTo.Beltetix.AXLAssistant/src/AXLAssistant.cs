/*
 * Checks edits to an AXL bus topology and keeps the ConsecutiveNumber of AXL communication
 * entities in sequence. The host calls the CheckXxx methods for drag, drop, move, replace, delete,
 * property, connect and new-device events, and CheckAll for a single master or a whole project.
 * CheckDrag accepts an edit by returning and rejects it by throwing a bare Exception. CheckDrop
 * and CheckDelete renumber the sibling chain and then fire the aligning control event on the
 * topology. The local-device limit and the logic-current budget checks report failures through
 * localized texts written to the message window. The COM topology objects are shared singleton
 * state, and Term releases them once the init counter drops to zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using RenbeTo.Beltetix.Logging;
using RenbeTo.Beltetix.Misc;
using IComponent3 = TopologyLib.IComponent3;
using ISimpleData3 = TopologyLib.ISimpleData3;
using ITopology3 = TopologyLib.ITopology3;
using ICharacteristic3 = TopologyLib.ICharacteristic3;

namespace RenbeTo.Beltetix.AXL.Assistant
{
	/// <summary>
	/// Fetches the events of BelteTix Topology.
	/// </summary>
	internal partial class AXLAssistant
	{
		#region "Class declarations"

		private const string cfgItemTypeConsecutiveNumber	= "AXLUI:ConsecutiveNumber";
		private const string BusConfigWindow				= "Busconfiguration";
		private const string ErrorWindow					= "Errors";
		private const string HelpFile						= "";

		/// <summary>
		/// Sentinel protocol values that GetProtocol can return: one marks the folder of
		/// unconnected devices, the other marks the project root.
		/// </summary>
		internal const string unconnected = "__UNCONNECTED__";
		internal const string project = "__PROJECT__";

		/// <summary>
		/// Protocol and communication-entity type strings, compared by value against what
		/// GetProtocol and GetCEType read from a component.
		/// </summary>
		internal const string axlProtocol = "AXL";
		internal const string pnioProtocol = "PNIO";
		internal const string moduleProtocol = "MODULE";
		internal const string master = "MASTER";
		internal const string slave = "SLAVE";
		internal const string devicemodule = "DEVICEMODULE";

		/// <summary>
		/// Passed as the first and third arguments of FireControlEvent each time consecutive
		/// numbers have been changed.
		/// </summary>
		private const int appEvent = 5165;
		private const int aligningConsecutiveNumberEvent = 5277;

		/// <summary>
		/// CheckAllCompile sends messages to the configured error window with severity mwtSevError,
		/// and every other value sends them to BusConfigWindow as instant errors. Insert also makes
		/// the local-device limit reserve one slot for the node being added.
		/// </summary>
		internal enum ActionType {Insert, Move, Replace, Delete, CheckAllCompile, CheckAllLoadProject };

		// Singleton instance
		// Volatile: Visible to all threads!!!
		private static volatile AXLAssistant instance = null;
		/// <summary>
		/// Guards the double-checked creation in Instance.
		/// </summary>
		private static object lockObject = new object ();

		/// <summary>
		/// Use counter for the shared COM objects: Term decrements it, and only the call that
		/// brings it to exactly zero releases them.
		/// </summary>
		internal int nInitCalls;
		/// <summary>
		/// When set, Term calls Term on the matching sub-topology before releasing its COM
		/// reference. When clear, the reference is only released.
		/// </summary>
		internal bool	bMustTermAXLTop;
		internal bool	bMustTermIBSTop;
		internal bool	bMustTermIPTop;

		// Topology access
		private TopologyLib.Topology m_Topology;
		/// <summary>
		/// These sub-topology objects are created together with the singleton and stay alive until
		/// Term releases them.
		/// </summary>
		private AXLTOPOLOGYLib.AXLTopology m_AXLTopology = new AXLTOPOLOGYLib.AXLTopologyClass();
		private IPPNIOTOPOLOGYLib.IPTopology m_IPTopology = new IPPNIOTOPOLOGYLib.IPTopologyClass();
		private IBSTOPOLOGYLib.IBSTopology m_IBSTopology = new IBSTOPOLOGYLib.IBSTopologyClass();

		// Namespace-XPath
		private TOPOLOGYXPATHLib.XPath xPathClass;

		private IAXLogger logger;
		/// <summary>
		/// Created lazily by SetLocaleID or GetText. cultureInfo stays null until SetLocaleID runs,
		/// and ResourceManager then falls back to the current UI culture.
		/// </summary>
		private ResourceManager resourceManager;
		private CultureInfo cultureInfo;

		#endregion "Class declarations"

		/// <summary>
		/// Creates the singleton instance.
		/// </summary>
		public static AXLAssistant Instance
		{
			get
			{
				// Double-checked locking: the first test skips the lock once the instance exists,
				// and the second test inside the lock stops two racing threads from each creating
				// one. volatile makes the finished object visible to other threads.
				if (instance == null)
				{
					lock (lockObject)
					{
						if (instance == null)
						{
							instance = new AXLAssistant();
						}
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// Default targets for CheckAll messages. CheckAll(piComp, …) overwrites them, and the
		/// values persist for later calls.
		/// </summary>
		private string checkAllInfoWindow = BusConfigWindow;
		private string checkAllErrorWindow = BusConfigWindow;
		private string checkAllWarningWindow = BusConfigWindow;

		/// <summary>
		/// Creates the logger of the instance.
		/// </summary>
		private AXLAssistant()
		{
			logger = LoggerFactory.GetLogger("AXLAssistant");
			logger.Debug("AXLAssistant created");
		}

		internal void Init(object pdispTopology, object pdispLayer)
		{
			// A non-Topology argument becomes null through the 'as' cast. pdispLayer is ignored.
			Init(pdispTopology as TopologyLib.Topology);
		}

		/// <summary>
		/// Destroy component state and reset component action to idle state.
		/// </summary>
		internal void Term()
		{
			try
			{
				// If Term is called more often than the counter was raised, the count goes below
				// zero and this release block is skipped.
				nInitCalls--;
				if (nInitCalls == 0)
				{
					// Each COM reference is released and then nulled, so a second pass of this
					// block finds nothing to release.
					if (xPathClass != null && System.Runtime.InteropServices.Marshal.IsComObject(xPathClass))
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(xPathClass);
						xPathClass = null;
					}

					if (m_AXLTopology != null && System.Runtime.InteropServices.Marshal.IsComObject(m_AXLTopology))
					{
						if (bMustTermAXLTop)
						{
							m_AXLTopology.Term();
						}
						System.Runtime.InteropServices.Marshal.ReleaseComObject(m_AXLTopology);
						m_AXLTopology = null;
					}

					if (m_IPTopology != null && System.Runtime.InteropServices.Marshal.IsComObject(m_IPTopology))
					{
						if (bMustTermIPTop)
						{
							m_IPTopology.Term();
						}
						System.Runtime.InteropServices.Marshal.ReleaseComObject(m_IPTopology);
						m_IPTopology = null;
					}
					if (m_IBSTopology != null && System.Runtime.InteropServices.Marshal.IsComObject(m_IBSTopology))
					{
						if (bMustTermIBSTop)
						{
							m_IBSTopology.Term();
						}
						System.Runtime.InteropServices.Marshal.ReleaseComObject(m_IBSTopology);
						m_IBSTopology = null;
					}

					// The base topology is only released; no Term call is made on it.
					if (m_Topology != null && System.Runtime.InteropServices.Marshal.IsComObject(m_Topology))
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(m_Topology);
						m_Topology = null;
					}
				}
			}
			catch (Exception e)
			{
				// An exception stops the sequence, so objects after the failing step keep their
				// references.
				logger.Error(e);
			}
		}

		internal void NewProjectCreated()
		{
		}

		#region "Private methods"

		/// <summary>
		/// Walks up the parent chain. It returns true at the first ancestor, or the component
		/// itself, whose protocol is the unconnected sentinel. It returns false at the project
		/// root, at a component without a parent, or on any exception.
		/// </summary>
		private bool IsInUnconnectedFolder(IComponent3 comp)
		{
			try
			{
				string strCompProto = GetProtocol(comp);
				if (strCompProto.CompareTo(unconnected) == 0)
				{
					return true;
				}

				if (strCompProto.CompareTo(project) == 0)
				{
					return false;
				}

				IComponent3 compParent = comp.GetParentComponent() as IComponent3;

				if (compParent == null)
					return false;
				return IsInUnconnectedFolder(compParent);
			}
			catch (Exception e)
			{
				logger.Error(e);
				return false;
			}
		}

		/// <summary>
		/// Depth-first collection of every AXL master below comp, including comp itself. Subtrees
		/// under the unconnected folder are not searched.
		/// </summary>
		private void GetMasters(IComponent3 comp, List<IComponent3> listMasters)
		{
			string protocol = GetProtocol(comp);
			string type = GetCEType(comp);

			if (protocol.CompareTo(axlProtocol) == 0 && type.CompareTo(master) == 0){
				listMasters.Add(comp);
			}

			if (protocol.CompareTo(unconnected) == 0)
			{
					return;
			}

			// GetComponent takes i by ref and may advance it. The loop ends once i passes the
			// child count or is no longer positive.
			int i = 1;
			while (i <= comp.GetComponentCount() && i > 0)
			{
				IComponent3 childComp = comp.GetComponent(ref i) as IComponent3;
				GetMasters(childComp, listMasters);
			}
		}

		private void CheckMaxNumLocalDevices(IComponent3 compMaster, ActionType actionType, out bool bSucceeded)
		{
			bSucceeded = false;
			// Maps the component to its AXL tree node through the topology's mapper interface and
			// delegates to the tree-node overload.
			AXLTOPOLOGYLib.IAgeAXLMapper axlMapper = (AXLTOPOLOGYLib.IAgeAXLMapper)m_AXLTopology;
			AXLTOPOLOGYLib.IAXLTreeNode axlTreeNode = axlMapper.ComponentToTreeNode(compMaster);
			CheckMaxNumLocalDevices(axlTreeNode, actionType, out bSucceeded);
		}

		/// <summary>
		/// Counts the active slaves among the children of the master's parent node and compares the
		/// count with the master's MaxNumLocalDevices. A deactivated master always passes. On
		/// failure it writes a message and leaves bSucceeded false.
		/// </summary>
		private void CheckMaxNumLocalDevices(	AXLTOPOLOGYLib.IAXLTreeNode piAXLTreeNodeMaster, ActionType actionType, out bool bSucceeded)
		{
			bSucceeded = false;
			bool bModMasterIsDeactivated = false;
			AXLTOPOLOGYLib.IAXLModule m_AXLMasterModule = GetAXLModFromAXLTNode(piAXLTreeNodeMaster);
			if (m_AXLMasterModule != null)
			{
				AXLTOPOLOGYLib.IAXLModuleProps props = m_AXLMasterModule.Properties;
				bModMasterIsDeactivated = props.IsDeactivated;
			}

			if (bModMasterIsDeactivated == true)
			{
				bSucceeded = true;
				return;
			}

			AXLTOPOLOGYLib.IAXLCommunicationEntityProps masterCErObject = piAXLTreeNodeMaster.ToCommunicationEntity.Properties;
			int nMaxNumLocalDevices = masterCErObject.MaxNumLocalDevices;
			int nNumSlaves = 0;
			foreach (AXLTOPOLOGYLib.IAXLTreeNode piAXLTreeNodeChild in piAXLTreeNodeMaster.ParentNode.ChildNodes)
			{
				AXLTOPOLOGYLib.IAXLModule actModule = null;				
				AXLTOPOLOGYLib.AXLTreeNodeType type = piAXLTreeNodeChild.NodeType;
				bool isDeactivated = false;
				bool isSlave = false;
				// Entity nodes and module nodes take their module and slave flag from different
				// places. Any other node type leaves actModule null and isSlave false, so it is
				// not counted.
				switch (type)
				{
					case AXLTOPOLOGYLib.AXLTreeNodeType.axl_entity_node_part:
						actModule = piAXLTreeNodeChild.ToCommunicationEntity.Module;
						isSlave = piAXLTreeNodeChild.ToCommunicationEntity.IsSlave;
						break;
					case AXLTOPOLOGYLib.AXLTreeNodeType.axl_mod_node_part:
						actModule = piAXLTreeNodeChild.ToModule;
						isSlave = actModule.CommunicationEntity.IsSlave;
						break;
				}

				if (actModule != null)
				{
					if (isSlave == true)
					{
						AXLTOPOLOGYLib.IAXLModuleProps props = actModule.Properties;
						isDeactivated = props.IsDeactivated;
					}
				}

				if (isSlave == true && isDeactivated == false)
				{
					nNumSlaves++;
				}
			}

			// Insert fails one slave earlier so that the new node still fits. Example: with a
			// limit of 63 and 63 active slaves, Insert fails (63 > 62), while Move and the
			// CheckAll modes pass (63 is not > 63).
			if (nNumSlaves > nMaxNumLocalDevices || (nNumSlaves > (nMaxNumLocalDevices - 1) && actionType == ActionType.Insert))
			{
				string msg = GetText("errorMaxNumLocalDevices");
				string ipDeviceName = "";
				try
				{
					IPPNIOTOPOLOGYLib.IAgeIPMapper ipMapper = m_IPTopology.AgeIPMapper;
					// %1 is replaced by the DNS name of the IP device that is the parent of the
					// master's IP node. If that lookup fails, the placeholder stays in the text.
					IPPNIOTOPOLOGYLib.IIPTreeNode ipTreeNode = ipMapper.ComponentToTreeNode(piAXLTreeNodeMaster.AgeComponent);
					ipDeviceName = ipTreeNode.ParentNode.ToIPDevice.DNSName;
					msg = msg.Replace("%1", ipDeviceName);
				}
				catch
				{}

				WriteAXLMessageToMwt(msg, actionType);
				return;
			}

			bSucceeded = true;
		}

		private void CheckMaxLogicCurrent(	IComponent3 compMaster, ActionType actionType, out bool bSucceeded)
		{
			bSucceeded = false;
			AXLTOPOLOGYLib.IAgeAXLMapper axlMapper = (AXLTOPOLOGYLib.IAgeAXLMapper)m_AXLTopology;
			AXLTOPOLOGYLib.IAXLTreeNode axlTreeNode = axlMapper.ComponentToTreeNode(compMaster);
			CheckMaxLogicCurrent(axlTreeNode, actionType, out bSucceeded);
		}

		/// <summary>
		/// Prueft im Zielknoten die tatsaechlich zur Verfuegung gestellte Stroeme anhand Zielknoten und einfuegenden Knoten
		/// </summary>
		/// <param name="piAXLTreeNodeDestination">Master an den eingefuegt werden soll</param>
		/// <param name="piAXLTreeNodeInsert">Einzufuegender Knoten</param>
		private void CheckMaxLogicCurrent(	AXLTOPOLOGYLib.IAXLTreeNode	piAXLTreeNodeDestination, AXLTOPOLOGYLib.IAXLTreeNode piAXLTreeNodeInsert, ActionType actionType, bool bMoveFromSameSystem, out bool bSucceeded)
		{
			bSucceeded = false;
			bool bModInsert = false;
			AXLTOPOLOGYLib.IAXLTreeNode axlNode = null;
			int nMaxCurrentInsert = 0;
			AXLTOPOLOGYLib.IAXLModule modInsert = GetAXLModFromAXLTNode(piAXLTreeNodeInsert);
			if (modInsert != null)
			{
				AXLTOPOLOGYLib.IAXLModuleProps props = modInsert.Properties;
				bModInsert = props.IsDeactivated;
				nMaxCurrentInsert = props.MaxLogicalCurrent;
			}

			// A deactivated module, or one that supplies or draws nothing (value >= 0), cannot
			// break the budget, so the check passes at once.
			if (bModInsert || 0 <= nMaxCurrentInsert)
			{
				bSucceeded = true;
				return;
			}

			AXLTOPOLOGYLib.IAXLModule modMaster = GetAXLModFromAXLTNode(piAXLTreeNodeDestination);
			if (modMaster != null)
			{
				AXLTOPOLOGYLib.IAXLModuleProps props = modMaster.Properties;
				bool bMod = props.IsDeactivated;
				int	nMaxCurrent = props.MaxLogicalCurrent;
				if(bMod == false && 0 < nMaxCurrent)
				{
					axlNode = piAXLTreeNodeDestination;
				}
			}

			// aktuell gueltige Anlaufpunkt fuer StromMax suchen
			if( axlNode == null )
			{
				AXLTOPOLOGYLib.IAXLTreeNode axlTNode = piAXLTreeNodeDestination.PredecessorNode;
	            while (axlTNode != null )
				{
					AXLTOPOLOGYLib.IAXLModule modTNode = GetAXLModFromAXLTNode(axlTNode);
					int nMaxCurrent = modTNode.Properties.MaxLogicalCurrent;
					if( ( 0 < nMaxCurrent ) && (modTNode.Properties.IsDeactivated == false))
					{
						axlNode = axlTNode;
						axlTNode = null;
					}
					if( axlNode == null)
					{
						axlTNode = axlTNode.PredecessorNode;
					}
				}
			}

			int nOldNrInsert = 0;
			int nNewNrInsert = 0;

			// The inserted node will take the number right after the destination.
			nNewNrInsert = modMaster.CommunicationEntity.Properties.ConsecutiveNumber + 1;

			// For a move inside the same parent, the moved node's current number is passed along
			// so the walk can skip its old position.
			if (bMoveFromSameSystem == true)
			{
				int nOldNrEndModule = GetAXLModFromAXLTNode(axlNode).CommunicationEntity.Properties.ConsecutiveNumber;
				nOldNrInsert = GetAXLModFromAXLTNode(piAXLTreeNodeInsert).CommunicationEntity.Properties.ConsecutiveNumber;
			}

			CheckMaxLogicCurrent(axlNode, actionType, nMaxCurrentInsert, nOldNrInsert, nNewNrInsert, out bSucceeded);
			return;
		}

		private void CheckMaxLogicCurrent(	AXLTOPOLOGYLib.IAXLTreeNode	piAXLTreeNodeMaster, ActionType actionType, out bool bSucceeded)
		{
			bSucceeded = false;
			// Zeros mean nothing is inserted, so the walk sums the existing chain. A node whose
			// consecutive number is 0 equals nOldNrInsert and is skipped as if it were being
			// moved.
			CheckMaxLogicCurrent(piAXLTreeNodeMaster, actionType, 0, 0, 0, out bSucceeded);
		}

		/// <summary>
		/// Budget walk: it starts with the start node's current and moves along SuccessorNode. A
		/// positive value replaces the running budget and a non-positive one is added to it. Where
		/// the insert position falls, the inserted module's draw is folded in first. The walk fails
		/// at the first negative budget.
		/// </summary>
		private void CheckMaxLogicCurrent(	AXLTOPOLOGYLib.IAXLTreeNode	piAXLTreeStart,	ActionType actionType,	int nMaxCurrentInsert,	int nOldNrInsert, int nNewNrInsert,	out bool bSucceeded)
		{
			bSucceeded = false;

			// master max current
			bool bModMasterIsDeactivated = false;
			int nMaxCurrent = 0;

			int nMaxCurrentNextChild = 0;

			AXLTOPOLOGYLib.IAXLModule m_AXLMasterModule = GetAXLModFromAXLTNode(piAXLTreeStart);
			if (m_AXLMasterModule != null)
			{
				AXLTOPOLOGYLib.IAXLModuleProps props = m_AXLMasterModule.Properties;
				bModMasterIsDeactivated = props.IsDeactivated;
				nMaxCurrent = props.MaxLogicalCurrent;

				int nNrMaster = m_AXLMasterModule.CommunicationEntity.Properties.ConsecutiveNumber;
				// The insert lands directly after the start node. nMaxCurrentNextChild counts how
				// far later numbers shift, so the message can name each module's number after the
				// insert.
				if (nNrMaster + 1 == nNewNrInsert)
				{
					nMaxCurrent += nMaxCurrentInsert;
					nMaxCurrentNextChild++;
					if (0 > nMaxCurrent)
					{
						string msg = GetText("errorMaxLogicCurrent");
						string ipDeviceName = "";
						try
						{
							IPPNIOTOPOLOGYLib.IAgeIPMapper ipMapper = m_IPTopology.AgeIPMapper;
							IPPNIOTOPOLOGYLib.IIPTreeNode ipTreeNode = ipMapper.ComponentToTreeNode(piAXLTreeStart.ParentNode.AgeComponent);
							ipDeviceName = ipTreeNode.ToIPDevice.DNSName;
							msg = msg.Replace("%1", ipDeviceName);
						}
						catch
						{}

						// %2 names the module that runs out of current, using its number after the
						// shift.
						int nNr = m_AXLMasterModule.CommunicationEntity.Properties.ConsecutiveNumber + nMaxCurrentNextChild;
						msg = msg.Replace("%2", nNr.ToString());

						WriteAXLMessageToMwt(msg, actionType);

						return;
					}
				}

				for (AXLTOPOLOGYLib.IAXLTreeNode piAXLTreeNode = piAXLTreeStart.SuccessorNode; piAXLTreeNode != null; piAXLTreeNode = piAXLTreeNode.SuccessorNode)
				{
					AXLTOPOLOGYLib.IAXLModule m_AXLModule = GetAXLModFromAXLTNode(piAXLTreeNode);
					int nNr = m_AXLModule.CommunicationEntity.Properties.ConsecutiveNumber;
					// Example: start node 1 supplies 1000, node 2 draws 300, node 3 draws 400, and
					// 400 is inserted after node 2 (nNewNrInsert 3). At node 2 the budget goes
					// 1000-400=600, then 600-300=300. At node 3 it goes 300-400=-100, and %2
					// becomes 3+1=4.
					if (nNr + 1 == nNewNrInsert)
					{
						nMaxCurrentNextChild++;
						if (0 < nMaxCurrentInsert)
						{
							nMaxCurrent =  nMaxCurrentInsert;
						}
						else
						{
							nMaxCurrent += nMaxCurrentInsert;
						}

						if( 0 > nMaxCurrent)
						{
							string msg = GetText("errorMaxLogicCurrent");
							string ipDeviceName = "";
							try
							{
								IPPNIOTOPOLOGYLib.IAgeIPMapper ipMapper = m_IPTopology.AgeIPMapper;
								IPPNIOTOPOLOGYLib.IIPTreeNode ipTreeNode = ipMapper.ComponentToTreeNode(piAXLTreeStart.ParentNode.AgeComponent);
								ipDeviceName = ipTreeNode.ToIPDevice.DNSName;
								msg = msg.Replace("%1", ipDeviceName);
							}
							catch
							{}

							int nNrErrorModule = m_AXLMasterModule.CommunicationEntity.Properties.ConsecutiveNumber + nMaxCurrentNextChild;
							msg = msg.Replace("%2", nNrErrorModule.ToString());

							WriteAXLMessageToMwt(msg, actionType);

							return;
						}

						int nMaxCurrentModule = m_AXLModule.Properties.MaxLogicalCurrent;
						if (0 < nMaxCurrentModule)
						{
							nMaxCurrent = nMaxCurrentModule;
						}
						else
						{
							nMaxCurrent += nMaxCurrentModule;
						}
					}
					else if(nOldNrInsert == nNr)
					{
						nMaxCurrentNextChild--;
					}
					else
					{
						int nMaxCurrentModule = m_AXLModule.Properties.MaxLogicalCurrent;
						if (0 < nMaxCurrentModule)
						{
							nMaxCurrent =  nMaxCurrentModule;
						}
						else
						{
							nMaxCurrent += nMaxCurrentModule;
						}
					}

					if( 0 > nMaxCurrent)
					{
						string msg = GetText("errorMaxLogicCurrent");
						string ipDeviceName = "";
						try
						{
							IPPNIOTOPOLOGYLib.IAgeIPMapper ipMapper = m_IPTopology.AgeIPMapper;
							IPPNIOTOPOLOGYLib.IIPTreeNode ipTreeNode = ipMapper.ComponentToTreeNode(piAXLTreeStart.ParentNode.AgeComponent);
							ipDeviceName = ipTreeNode.ToIPDevice.DNSName;
							msg = msg.Replace("%1", ipDeviceName);
						}
						catch
						{}
						int nNrErrorModule = m_AXLModule.CommunicationEntity.Properties.ConsecutiveNumber + nMaxCurrentNextChild;
						msg = msg.Replace("%2", nNrErrorModule.ToString());

						WriteAXLMessageToMwt(msg, actionType);
						return;
					}
				}
			}

			if (bModMasterIsDeactivated)
			{
				bSucceeded = true;
				return;
			}

			// all checks succeeded
			bSucceeded = true;
			return;
		}

		/// <summary>
		/// Checks the topology and writes errors.
		/// </summary>
		/// <param name="pbstrErrMsg">Error message.</param>
		/// <param name="piCompRoot">Root component.</param>
		/// <param name="piCharErr1">Component of error1.</param>
		/// <param name="piCharErr2">Component of error2.</param>
		internal void CheckAll(out string pbstrErrMsg, IComponent3 piCompRoot, out ICharacteristic3 piCharErr1, out ICharacteristic3 piCharErr2, out string UUIDOfErrorDB)
		{
			pbstrErrMsg = null;
			piCharErr1 = null;
			piCharErr2 = null;
			UUIDOfErrorDB = null;

			// Starts true, so an exception before any check runs is only logged and does not
			// throw.
			bool bSucceeded = true;
			try
			{
				string protocol		= GetProtocol(piCompRoot);
				string type			= GetCEType(piCompRoot);

				ActionType actionType = ActionType.CheckAllCompile;

				if (protocol.CompareTo(axlProtocol) == 0 && type.CompareTo(master) == 0)
				{
					CheckMaxNumLocalDevices(piCompRoot, actionType, out bSucceeded);
					if (bSucceeded)
					{
						CheckMaxLogicCurrent(piCompRoot, actionType, out bSucceeded);
					}
				}
				else if(protocol.CompareTo(project) == 0)  //project -> check all
				{
					actionType = ActionType.CheckAllLoadProject;
					List<IComponent3> masterList = new List<IComponent3>();
					GetMasters(piCompRoot, masterList);
					// bSucceeded is reassigned for each master, so the exception after the loop
					// reflects the result of the last master checked.
					foreach(IComponent3 comp in masterList)
					{
						CheckMaxNumLocalDevices(comp, actionType, out bSucceeded);
						if (bSucceeded)
						{
							CheckMaxLogicCurrent(comp, actionType, out bSucceeded);
						}
					}
				}
			}
			catch(Exception ex)
			{
				logger.Error(ex);
			}

			if (!bSucceeded)
			{
				throw new Exception();
			}
			return;
		}

		internal void CheckInsertDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompIns,
			IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
		{
			CheckDrag(out pbstrErrMsg, piCompRoot, piCompIns, piCompDest, bAsChild, out UUIDOfErrorDB, ActionType.Insert);
		}

		internal void CheckInsertDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompIns,
			IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
		{
			CheckDrop(out pbstrErrMsg, piCompRoot, piCompIns, piCompDest, bAsChild, out UUIDOfErrorDB, ActionType.Insert);
		}

		internal void CheckMoveDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompMove,
			IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
		{
			CheckDrag(out pbstrErrMsg, piCompRoot, piCompMove, piCompDest, bAsChild, out UUIDOfErrorDB, ActionType.Move);
		}

		internal void CheckMoveDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompMove,
			IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
		{
			CheckDrop(out pbstrErrMsg, piCompRoot, piCompMove, piCompDest, bAsChild, out UUIDOfErrorDB, ActionType.Move);
		}

		internal void CheckReplaceDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompPalett,
			IComponent3 piCompReplace, out string UUIDOfErrorDB)
		{
			// For a replace, the component being replaced acts as the drop target, with asChild 0.
			CheckDrag(out pbstrErrMsg, piCompRoot, piCompPalett, piCompReplace, 0, out UUIDOfErrorDB, ActionType.Replace);
		}

		internal void CheckReplaceDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompPalett,
			IComponent3 piCompReplace, out string UUIDOfErrorDB)
		{
			CheckDrop(out pbstrErrMsg, piCompRoot, piCompPalett, piCompReplace, 0, out UUIDOfErrorDB, ActionType.Replace);
		}

		/// <summary>
		/// Deleting a node closes the gap: every successor's number drops by one (deleting 3 of
		/// 1..5 turns 4,5 into 3,4), and then the aligning event is fired. It never rejects a
		/// delete, and errors are only logged.
		/// </summary>
		internal void CheckDelete(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piComp, out string UUIDOfErrorDB)
		{
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";
			#region AXL
			try
			{
				AXLTOPOLOGYLib.IAgeAXLMapper axlMapper = (AXLTOPOLOGYLib.IAgeAXLMapper)m_AXLTopology;

				AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeOrigin = axlMapper.ComponentToTreeNode(piComp);
				for (AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeOriginSuccessor = axlTreeNodeOrigin.SuccessorNode; axlTreeNodeOriginSuccessor != null; axlTreeNodeOriginSuccessor = axlTreeNodeOriginSuccessor.SuccessorNode)
				{
					axlTreeNodeOriginSuccessor.ToCommunicationEntity.Properties.ConsecutiveNumber =
						axlTreeNodeOriginSuccessor.ToCommunicationEntity.Properties.ConsecutiveNumber - 1;
				}

				((ITopology3)m_Topology).FireControlEvent(
					appEvent,
					0,
					aligningConsecutiveNumberEvent,
					null,
					null,
					null
					);

			}
			catch(Exception ex)
			{
				logger.Error(ex);
			}
			#endregion AXL
			return;
		}

		internal void CheckPropertyChange(out string pbstrErrMsg, IComponent3 piCompRoot, ISimpleData3 pData, object vValue, out string UUIDOfErrorDB)
		{
			// Sets both outputs to empty and runs no check, so property changes pass here.
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";
			#region AXL
			{
			}
			#endregion AXL
			return;
		}

#pragma warning disable 1573 // Parameter is missing in the comment
		internal void CheckConnect(out string pbstrErrMsg, IComponent3 piCompRoot, ICharacteristic3 piCharConn1, ICharacteristic3 piCharConn2, out string UUIDOfErrorDB)
#pragma warning restore
		{
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";
			#region AXL
			{
			}
			#endregion AXL
			return;
		}

#pragma warning disable 1573 // Parameter is missing in the comment
		internal void CheckDisconnect(out string pbstrErrMsg, IComponent3 piCompRoot, ICharacteristic3 piCharConn1, ICharacteristic3 piCharConn2, out string UUIDOfErrorDB)
#pragma warning restore
		{
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";
			#region AXL
			{
			}
			#endregion AXL
			return;
		}

		/// <summary>
		/// Resets a newly placed device. A slave gets default input and output process data,
		/// ConsecutiveNumber 0, cleared IDs, names, signal texts and terminal IDs, and a stamped
		/// FileVersion. A master only gets its number reset. Other types are left as they are.
		/// </summary>
		internal void CheckNewDevice(out string pbstrErrMsg, IComponent3 piComponent3, out string UUIDOfErrorDB)
		{
			pbstrErrMsg = "";
			UUIDOfErrorDB = "";

			string cetype = GetCEType(piComponent3);

			if (cetype.CompareTo(slave) == 0)
			{
				// Adds one input item and one output item. An exception from reading the lengths
				// is not caught here and reaches the caller.
				CreateDefaultPD(piComponent3);
				CreateDefaultPD(piComponent3, true);

				AXLTOPOLOGYLib.IAgeAXLMapper axlMapper = (AXLTOPOLOGYLib.IAgeAXLMapper)m_AXLTopology;
				AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeProd = axlMapper.ComponentToTreeNode(piComponent3);
				AXLTOPOLOGYLib.IAXLModule axlModule = GetAXLModFromAXLTNode(axlTreeNodeProd);
				axlTreeNodeProd.ToCommunicationEntity.Properties.ConsecutiveNumber = 0;

				if (axlModule != null)
				{
					AXLTOPOLOGYLib.IAXLModuleProps props = axlModule.Properties;
					props.ModuleEquipmentId = "";
					props.DeviceName = "";


					string fileVersion = "";
					try
					{
						System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
						fileVersion = asm.GetName().Version.ToString();
						AXLTOPOLOGYLib.IAXLCommunicationEntityProps ceProps = axlTreeNodeProd.ToCommunicationEntity.Properties;
						string fileVal = ceProps.FileVersion;
						// The new value is the old FileVersion, the entity's FormatVersion and
						// this assembly's version, joined by semicolons. Failures are ignored.
						ceProps.FileVersion = fileVal + ";" + axlTreeNodeProd.ToCommunicationEntity.Properties.FormatVersion + ";" + fileVersion;
					}
					catch
					{}
				}

				if (axlModule != null)
				{
					AXLTOPOLOGYLib.IAXLSignalCollection axlSignalCollection = axlModule.CommunicationEntity.Signals;
					long nSigCount = axlSignalCollection.Count;
					// Signal and terminal collections are indexed from 1 up to Count inclusive.
					for (int nSigCntr = 1; nSigCntr <= nSigCount; nSigCntr++)
					{
						axlSignalCollection[nSigCntr].FunctionText = "";
					}
				}

				if (axlModule != null)
				{
					long nTermCount = axlModule.Terminals.Count;
					for (int nTermCntr = 1; nTermCntr <= nTermCount; nTermCntr++)
					{
						axlModule.Terminals[nTermCntr].TerminalEquipmentId = "";
					}
				}
			}
			else if (cetype.CompareTo(master) == 0)
			{
				AXLTOPOLOGYLib.IAgeAXLMapper axlMapper = (AXLTOPOLOGYLib.IAgeAXLMapper)m_AXLTopology;
				AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeMaster = axlMapper.ComponentToTreeNode(piComponent3);

				axlTreeNodeMaster.ToCommunicationEntity.Properties.ConsecutiveNumber = 0;
			}
		}

		/// <summary>Create a process data item (it will be removed from XML after save)</summary>
		/// <param name="piComponent3"></param>
		private void CreateDefaultPD(IComponent3 piComponent3)
		{
			CreateDefaultPD(piComponent3, false);
		}
		
		/// <summary>Create a process data item (it will be removed from XML after save)</summary>
		/// <param name="piComponent3"></param>
		private void CreateDefaultPD(IComponent3 piComponent3, bool DirectionOut)
		{
			string val = "";
			if (DirectionOut == false)
				TopologyHelper.GetStringAttribute(
					piComponent3,
					"root",
					"/deviceInfo/device/DeviceManagerObject/communicationEntity/cfgItemList/dedicatedCfgItem[@dedicatedCfgItemType='AXL:InputLength']",
					xPathClass,
					out val);
			else
				TopologyHelper.GetStringAttribute(
					piComponent3,
					"root",
					"/deviceInfo/device/DeviceManagerObject/communicationEntity/cfgItemList/dedicatedCfgItem[@dedicatedCfgItemType='AXL:OutputLength']",
					xPathClass,
					out val);
			
			// Convert.ToInt32 turns a null string into 0, so a missing length adds no item. A
			// non-numeric value throws a FormatException.
			int numOfBits = System.Convert.ToInt32(val);
			int numOfBytes = numOfBits / 8;
			// Rounds up: 12 bits gives 12/8 = 1 with remainder 4, so 2 bytes, while 16 bits gives
			// exactly 2.
			if((numOfBits % 8) != 0)
			{
				numOfBytes++;
			}

			if(numOfBytes > 0)
			{
				TOPOLOGYXPATHLib.XPathExecResult xPathRes = xPathClass.Exec(
					((piComponent3.GetCharacteristicInterface().GetCharacteristicByKey("root")) as ISimpleData3),
					"/deviceInfo/device/DeviceManagerObject/communicationEntity/processDataItemList");
				// Only the first match is used. With no list present, nothing is added.
				if(xPathRes.GetCount() > 0)
				{
					ISimpleData3 sD3 = null;
					xPathRes.GetNext(out sD3);
					ICharacteristic3 parent = (sD3 as ICharacteristic3);

					ICharacteristic3 pDCharAdd = parent.AddCharacteristic(
						TopologyLib.TYPES.SIMPLEDATA,  "processDataItem");
					ISimpleData3 simpleData = (pDCharAdd.AddCharacteristic(
						TopologyLib.TYPES.SIMPLEDATA, "@signalType")) as ISimpleData3;
					simpleData.SetData("X");
					simpleData = (pDCharAdd.AddCharacteristic(
						TopologyLib.TYPES.SIMPLEDATA, "@processDataItemType")) as ISimpleData3;
					simpleData.SetData("AXLPD");
					simpleData = (pDCharAdd.AddCharacteristic(
						TopologyLib.TYPES.SIMPLEDATA, "@enabled")) as ISimpleData3;
					simpleData.SetData("YES");
					simpleData = (pDCharAdd.AddCharacteristic(
						TopologyLib.TYPES.SIMPLEDATA, "accessPath")) as ISimpleData3;
					simpleData.SetData("0.0");
					if (DirectionOut == false)
					{
						simpleData = (pDCharAdd.AddCharacteristic(
							TopologyLib.TYPES.SIMPLEDATA, "@uniqueID")) as ISimpleData3;
						simpleData.SetData("io_d_in_AXLAssi");
						simpleData = (pDCharAdd.AddCharacteristic(
							TopologyLib.TYPES.SIMPLEDATA, "@direction")) as ISimpleData3;
						simpleData.SetData("I");
						simpleData = (pDCharAdd.AddCharacteristic(
							TopologyLib.TYPES.SIMPLEDATA, "label")) as ISimpleData3;
						simpleData.SetData("~IN");
					}
					else
					{
						simpleData = (pDCharAdd.AddCharacteristic(
							TopologyLib.TYPES.SIMPLEDATA, "@uniqueID")) as ISimpleData3;
						simpleData.SetData("io_d_out_AXLAssi");
						simpleData = (pDCharAdd.AddCharacteristic(
							TopologyLib.TYPES.SIMPLEDATA, "@direction")) as ISimpleData3;
						simpleData.SetData("Q");
						simpleData = (pDCharAdd.AddCharacteristic(
							TopologyLib.TYPES.SIMPLEDATA, "label")) as ISimpleData3;
						simpleData.SetData("~OUT");
					}
					ICharacteristic3 dataType = pDCharAdd.AddCharacteristic(
						TopologyLib.TYPES.SIMPLEDATA, "datatype");
					
					string IEC61131Value = "";
					string WinVtValue = "";
					string DataTypeValue = "";

					string nameValue = "";
					string bitLenghtValue = "";
					string interpretationValue = "";

					bool bIsOctetstring = false;

					// Sizes of 1, 2, 4 and 8 bytes map to the elementary types. Any other size
					// becomes an octet string: 3 bytes gives OCTETSTRING[3] with bitLength 24 and
					// the extra name, bitLength and interpretation attributes.
					switch (numOfBytes)
					{
						case 1:
							IEC61131Value = "BYTE";
							WinVtValue = "VT_UI1";
							DataTypeValue = "bitstring8";
							break;
						case 2:
							IEC61131Value = "WORD";
							WinVtValue = "VT_UI2";
							DataTypeValue = "bitstring16";
							break;
						case 4:
							IEC61131Value = "DWORD";
							WinVtValue = "VT_UI4";
							DataTypeValue = "bitstring32";
							break;
						case 8:
							IEC61131Value = "LWORD";
							WinVtValue = "VT_UI8";
							DataTypeValue = "bitstring64";
							break;
						default: // Octetstring
							IEC61131Value = ("OCTETSTRING[" + numOfBytes + "]");
							WinVtValue = "";
							DataTypeValue = "udt";

							// we need these for ST basedTypes
							nameValue = "OCTETSTRING[" + numOfBytes + "]";
							bitLenghtValue = (numOfBytes*8).ToString();
							interpretationValue = "BIT";
							bIsOctetstring = true;
							break;
					}
					simpleData = (dataType.AddCharacteristic(
						TopologyLib.TYPES.SIMPLEDATA, "@IEC61131")) as ISimpleData3;
					simpleData.SetData(IEC61131Value);

					simpleData = (dataType.AddCharacteristic(
						TopologyLib.TYPES.SIMPLEDATA, "@Win_VT")) as ISimpleData3;
					simpleData.SetData(WinVtValue);

					simpleData = (dataType.AddCharacteristic(
						TopologyLib.TYPES.SIMPLEDATA, "@_DataType")) as ISimpleData3;
					simpleData.SetData(DataTypeValue);

					if (bIsOctetstring == true)
					{
						simpleData = (dataType.AddCharacteristic(
							TopologyLib.TYPES.SIMPLEDATA, "@name")) as ISimpleData3;
						simpleData.SetData(nameValue);

						simpleData = (dataType.AddCharacteristic(
							TopologyLib.TYPES.SIMPLEDATA, "@bitLength")) as ISimpleData3;
						simpleData.SetData(bitLenghtValue);

						simpleData = (dataType.AddCharacteristic(
							TopologyLib.TYPES.SIMPLEDATA, "@interpretation")) as ISimpleData3;
						simpleData.SetData(interpretationValue);
					}
				}
			}
		}

		/// <summary>
		/// Stores the three window names for later messages, then runs the check. The error texts
		/// are discarded, and a failure reaches the caller as the thrown exception.
		/// </summary>
		internal void CheckAll(IComponent3 piComp, string StatusWindow, string ErrorWindow, string WarningWindow)
		{
			checkAllInfoWindow = StatusWindow;
			checkAllErrorWindow = ErrorWindow;
			checkAllWarningWindow = WarningWindow;

			string PbstrErrMsg;
			ICharacteristic3 pbCErr1;
			ICharacteristic3 pbCErr2;
			string UUIDOfErrorDB;

			CheckAll(out PbstrErrMsg, piComp, out pbCErr1, out pbCErr2, out UUIDOfErrorDB);
		}

		private void topology_LanguageChanged(int lLCID)
		{
			try
			{
				// Errors from an unknown locale are logged, and the previous culture stays in
				// place.
				SetLocaleID(lLCID);
			}
			catch (Exception ex)
			{
				logger.Error(ex);
			}
		}

		private void SetLocaleID(int localeID)
		{
			if (resourceManager == null)
			{
				string Dll = "RenbeTo.Beltetix.AXL.Assistant.StringTable";  //parameter-string: ResourceFileName
				resourceManager = new ResourceManager( Dll, GetType().Assembly );
			}
			// Maps the Windows LCID to a UI language and then to a culture name, and GetText looks
			// texts up in that culture.
			cultureInfo	= new CultureInfo(UILanguages.Instance.GetCultureName(UILanguages.Instance.GetLanguageByLocaleID(localeID)));  //LCID language
		}

		/// <summary>
		/// Retrieves a text from the resource file.
		/// </summary>
		/// <param name="textID">The ID of the text which should be returned.</param>
		/// <returns>The text (which is defined for the given ID) from the resource file.</returns>
		private string GetText(string textID)
		{
			// Same lazy creation as in SetLocaleID, so texts can be read before any language
			// change has arrived.
			if (resourceManager == null)
			{
				string Dll = "RenbeTo.Beltetix.AXL.Assistant.StringTable";  //parameter-string: ResourceFileName
				resourceManager = new ResourceManager( Dll, GetType().Assembly );
			}
			return resourceManager.GetString( textID, cultureInfo );
		}

		private void WriteAXLMessageToMwt(string text, ActionType actionType)
		{
			WriteAXLMessageToMwt(text, 0, actionType);
		}

		private void WriteAXLMessageToMwt(string text, int helpID, ActionType actionType)
		{
			string window;
			int severity;
			if(actionType == ActionType.CheckAllCompile)
			{
				window = checkAllErrorWindow;
				// A configured error window that is null or empty falls back to the Errors window.
				if(string.IsNullOrEmpty(window))
				{
					window = ErrorWindow;
				}
				severity = (int)MWTMESSAGEOUTPUTLib.MwtSeverity.mwtSevError;
			}
			else
			{
				window = BusConfigWindow;
				severity = (int)MWTMESSAGEOUTPUTLib.MwtSeverity.mwtSevErrorInstant;
			}

			WriteMwtMessage(text, window, severity, "", helpID);
		}

		private static void WriteMwtMessage(
			string text,
			string window,
			int severity,
			string helpFile,
			int helpID )
		{
			// A new writer is created for each message, and Submit also brings the target window
			// to the front.
			MWTMESSAGEOUTPUTLib.IWriteMessage mwtWriter = new MWTMESSAGEOUTPUTLib.MWTMessageWriterClass();
			MWTMESSAGEOUTPUTLib.IMessage mwtMessage = mwtWriter.NewEntry();

			mwtMessage.MessageText = text;
			mwtMessage.Severity = severity;
			mwtMessage.HelpFile = helpFile;
			mwtMessage.HelpId = helpID;
			mwtMessage.OutputWindow = window;
			mwtMessage.ActivateWindow = true;

			mwtMessage.Submit();
		}

		/// <summary>
		/// Returning allows the drag, and throwing a bare Exception forbids it. The rules run in
		/// order: a node dragged onto itself is forbidden, multi-CE child nodes are allowed, AXL
		/// items dropped into the unconnected folder are allowed, other targets inside that folder
		/// are forbidden, and an AXL slave is allowed next to an AXL slave or master. Everything
		/// else is forbidden.
		/// </summary>
		internal void CheckDrag(out string errMsg, IComponent3 compRoot, IComponent3 compAction, IComponent3 compDest, int asChild, out string UUIDOfErrorDB, ActionType actionType)
		{
			UUIDOfErrorDB = "";
			errMsg = "";

			if(actionType == ActionType.Move)
			{
				// Components are compared by base-interface ID, so a move onto itself is rejected.
				if (compAction.GetBaseInterface().GetID() == compDest.GetBaseInterface().GetID())
				{
					throw new Exception();
				}
			}

			string compDestProto = GetProtocol(compDest);
			string parentCompDestProto = "";

			string compActionProto = GetProtocol(compAction);
			string compRootProto = GetProtocol(compRoot);
			
			string compDestType = GetCEType(compDest);
			string compActionType = GetCEType(compAction);
			string compRootType = GetCEType(compRoot);

			// The project root's parent is not looked up, so parentCompDestProto stays "" there.
			if (project != compDestProto)
			{
				IComponent3 parentCompDest = compDest.GetParentComponent() as IComponent3;
				if (parentCompDest != null)
					parentCompDestProto = GetProtocol(parentCompDest);
			}

			#region IPPNIO
			try
			{
				AXLTOPOLOGYLib.IAgeAXLMapper m_axlMapper = (AXLTOPOLOGYLib.IAgeAXLMapper)m_AXLTopology;
				AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeAction = m_axlMapper.ComponentToTreeNode(compAction);

				// Multi-CE child nodes skip every further rule and are always allowed. A mapping
				// failure is only logged, and the remaining rules still run.
				if (axlTreeNodeAction.IsMultiCEChildNode)
				{
					return;
				}
			}
			catch(Exception ex)
			{
				logger.Error(ex);
			}
			#endregion IPPNIO

			// An AXL item dropped as a child of the unconnected folder, or as a sibling inside it,
			// is always accepted.
			if (asChild == 1 && compDestProto.CompareTo(unconnected) == 0 && compActionProto.CompareTo(axlProtocol) == 0)
			{
				return;
			}

			if (asChild == 0 && parentCompDestProto.CompareTo(unconnected) == 0 && compActionProto.CompareTo(axlProtocol) == 0)
			{
				return;
			}

			if (IsInUnconnectedFolder(compDest))
			{
				throw new Exception();
			}
			
			if (asChild == 0 && compDestProto.CompareTo(axlProtocol) == 0 && compActionProto.CompareTo(axlProtocol) == 0
					&& compDestType.CompareTo(slave) == 0  && compActionType.CompareTo(slave) == 0)
			{
				return;
			}

			if (asChild == 0 && compDestProto.CompareTo(axlProtocol) == 0 && compActionProto.CompareTo(axlProtocol) == 0
					&& compDestType.CompareTo(master) == 0  && compActionType.CompareTo(slave) == 0)
			{
				return;
			}
			
			throw new Exception();
		}

		/// <summary>
		/// Never rejects: every error is logged. It runs the limit checks against the destination's
		/// master, renumbers the affected chain, and fires the aligning event.
		/// </summary>
		internal void CheckDrop(out string errMsg, IComponent3 compRoot, IComponent3 compAction, IComponent3 compDest, int asChild, out string UUIDOfErrorDB, ActionType actionType)
		{
			errMsg = "";
			UUIDOfErrorDB = "";
			#region AXL

			try
			{
				string compDestProtocol = GetProtocol(compDest);
				string compActionProtocol = GetProtocol(compAction);
				string compDestCEType = GetCEType(compDest);
				string compActionCEType = GetCEType(compAction);

				AXLTOPOLOGYLib.IAgeAXLMapper axlMapper = (AXLTOPOLOGYLib.IAgeAXLMapper)m_AXLTopology;
				AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeAction = axlMapper.ComponentToTreeNode(compAction);
				AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeDest = axlMapper.ComponentToTreeNode(compDest);

				// bSameParent is set when both nodes share a parent or when the destination is the
				// action node's parent. A missing parent throws inside the try and leaves it
				// false.
				bool bSameParent = false;
				try
				{
					if (axlTreeNodeAction.ParentNode.ObjectId == axlTreeNodeDest.ParentNode.ObjectId)
					{
						bSameParent = true;
					}
				}
				catch {}

				try
				{
					if (axlTreeNodeAction.ParentNode.ObjectId == axlTreeNodeDest.ObjectId)
					{
						bSameParent = true;
					}
				}
				catch {}


				//CheckMaxSystemCurrent
				if(compDestProtocol.CompareTo(unconnected) != 0) // should not happen
				{
					AXLTOPOLOGYLib.AXLCommunicationEntity CErDest = axlTreeNodeDest.ToCommunicationEntity;
					AXLTOPOLOGYLib.AXLCommunicationEntity masterDest = null;
					if (CErDest != null)
					{
						masterDest = CErDest.Master;
					}

					AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeMasterDest = null;
					if (masterDest != null)
					{
						axlTreeNodeMasterDest = masterDest.ToTreeNode;
					}

					if (axlTreeNodeMasterDest != null)
					{
						bool bSucceeded = false;
						// The result only decides whether the current check also runs. A failure
						// writes a message but does not stop the drop.
						CheckMaxNumLocalDevices(axlTreeNodeMasterDest, ActionType.Insert, out bSucceeded); //from insert so that no 5°C error-message
						if (bSucceeded)
						{
							CheckMaxLogicCurrent(axlTreeNodeDest, axlTreeNodeAction, ActionType.Insert, bSameParent, out bSucceeded);
						}
					}
				}

				if (asChild == 0 && compDestProtocol.CompareTo(axlProtocol) == 0 && compActionProtocol.CompareTo(axlProtocol) == 0
						&& compDestCEType.CompareTo(slave) == 0 && compActionCEType.CompareTo(slave) == 0)
				{
					// Renumbering within one parent. The loop starts at collection index 2, so the
					// first child keeps its number, and the collection order is assumed to match
					// the old numbers (index minus 1).
					if (bSameParent)
					{
						// Moving to an earlier place. Example: children at indexes 2..6 with
						// numbers 1..5, and number 5 moved after number 2: 1 and 2 stay, 3 and 4
						// become 4 and 5, and the moved node becomes 3.
						if (axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber <
							axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber)
						{
							AXLTOPOLOGYLib.IAXLTreeNodeCollection coll = axlTreeNodeDest.ParentNode.ChildNodes;
							long nCount = coll.Count;
							for (int nCntr = 2; nCntr <= nCount; nCntr++)
							{
								if (coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber <=
									axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber)
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr - 1;
								}
								else if(coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber <
									axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber)
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr;
								}
								else if(coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber ==
									axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber)
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber =
										axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber + 1;
								}
								else
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr - 1;
								}
							}
							axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber =
								axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber + 1;
						}
						else
						{
							// Moving to a later place. Example: numbers 1..5, and number 2 moved
							// after number 4: 1 stays, the moved node briefly takes 4, 3 and 4
							// become 2 and 3, and 5 stays. The destination is renumbered inside
							// the loop, so the final assignment uses its new number, 3, and gives
							// the moved node 4.
							AXLTOPOLOGYLib.IAXLTreeNodeCollection coll = axlTreeNodeDest.ParentNode.ChildNodes;
							long nCount = coll.Count;
							long nActionNr = axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber;
							for (int nCntr = 2; nCntr <= nCount; nCntr++)
							{
								if(coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber < nActionNr)
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr - 1;
								}
								else if(coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber == nActionNr)
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber =
										axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber;
								}
								else if(coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber <=
											axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber)
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr - 2;
								}
								else
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr - 1;
								}
							}
							axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber =
								axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber + 1;
						}
					}
					else
					{
						// From another parent, the moved node follows the destination, and every
						// successor of the destination moves up by one.
						axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber =
							axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber + 1;

						for (AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeDestSucc = axlTreeNodeDest.SuccessorNode; axlTreeNodeDestSucc != null; axlTreeNodeDestSucc = axlTreeNodeDestSucc.SuccessorNode)
						{
							axlTreeNodeDestSucc.ToCommunicationEntity.Properties.ConsecutiveNumber =
								axlTreeNodeDestSucc.ToCommunicationEntity.Properties.ConsecutiveNumber + 1;
						}
					}
				}

				if (asChild == 0 && compDestProtocol.CompareTo(axlProtocol) == 0 && compActionProtocol.CompareTo(axlProtocol) == 0
						&& compDestCEType.CompareTo(master) == 0 && compActionCEType.CompareTo(slave) == 0)
				{
					// When the slave is dropped next to a master of the same parent, only a move
					// to an earlier place renumbers, using the same scheme as above. Otherwise
					// nothing changes.
					if (bSameParent)
					{
						if (axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber <
							axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber)
						{
							AXLTOPOLOGYLib.IAXLTreeNodeCollection coll = axlTreeNodeDest.ParentNode.ChildNodes;
							long nCount = coll.Count;
							for (int nCntr = 2; nCntr <= nCount; nCntr++)
							{
								if (coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber <=
									axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber)
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr - 1;
								}
								else if(coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber <
									axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber)
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr;
								}
								else if(coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber ==
									axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber)
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber =
										axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber + 1;
								}
								else
								{
									coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr - 1;
								}
							}
							axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber =
								axlTreeNodeDest.ToCommunicationEntity.Properties.ConsecutiveNumber + 1;
						}
					}
					else
					{
						// From another parent, the moved node gets 1, and every child from index 2
						// onward is set to its collection index.
						axlTreeNodeAction.ToCommunicationEntity.Properties.ConsecutiveNumber = 1;

						AXLTOPOLOGYLib.IAXLTreeNodeCollection coll = axlTreeNodeDest.ParentNode.ChildNodes;
						long nCount = coll.Count;

						for (int nCntr = 2; nCntr <= nCount; nCntr++)
						{
							coll[nCntr].ToCommunicationEntity.Properties.ConsecutiveNumber = nCntr;
						}
					}
				}
				else if(compActionProtocol.CompareTo(axlProtocol) == 0 &&
					bSameParent == false && 
					compActionCEType.CompareTo(master) != 0)
				{
					try
					{
						for (AXLTOPOLOGYLib.IAXLTreeNode axlTreeNodeActionSucc = axlTreeNodeAction.SuccessorNode; axlTreeNodeActionSucc != null; axlTreeNodeActionSucc = axlTreeNodeActionSucc.SuccessorNode)
						{
							axlTreeNodeActionSucc.ToCommunicationEntity.Properties.ConsecutiveNumber =
								axlTreeNodeActionSucc.ToCommunicationEntity.Properties.ConsecutiveNumber - 1;
						}

						((ITopology3)m_Topology).FireControlEvent(
							appEvent,
							0,
							aligningConsecutiveNumberEvent,
							null,
							null,
							null
							);
					}
					catch(Exception ex)
					{
						logger.Error(ex);
					}

				}

				((ITopology3)m_Topology).FireControlEvent(
					appEvent,
					0,
					aligningConsecutiveNumberEvent,
					null,
					null,
					null
					);
			}
			catch(Exception ex)
			{
				logger.Error(ex);
			}
			#endregion AXL
		}

		/// <summary>
		/// Reads the protocol from the device description. If that fails, it follows the
		/// communicationEntityRef link. The result is whatever the helper wrote into protocol.
		/// </summary>
		private string GetProtocol(IComponent3 comp)
		{
			string protocol;
			if (!TopologyHelper.GetStringAttribute(
				comp, "root",
				"/deviceInfo/device/DeviceManagerObject/communicationEntity/@protocol",
				xPathClass,
				out protocol))
			{
				TopologyHelper.GetStringAttribute(
					comp, "root",
					"/communicationEntityRef==>@protocol",
					xPathClass,
					out protocol);
			}

			return protocol;
		}

		/// <summary>
		/// Same two-step lookup as GetProtocol, but for the communication-entity type (for example
		/// MASTER or SLAVE).
		/// </summary>
		private string GetCEType(IComponent3 comp)
		{
			string type;
			if (!TopologyHelper.GetStringAttribute(
				comp, "root",
				"/deviceInfo/device/DeviceManagerObject/communicationEntity/@communicationEntityType",
				xPathClass,
				out type))
			{
				TopologyHelper.GetStringAttribute(
					comp, "root",
					"/communicationEntityRef==>@communicationEntityType",
					xPathClass,
					out type);
			}

			return type;
		}

		#region "AXL local"

		//AXL
		private AXLTOPOLOGYLib.IAXLModule GetAXLModFromAXLTNode(AXLTOPOLOGYLib.IAXLTreeNode piAXLTreeNode)
		{
			AXLTOPOLOGYLib.IAXLModule actModule = null;
			if (piAXLTreeNode != null)
			{
				switch (piAXLTreeNode.NodeType)
				{
					case AXLTOPOLOGYLib.AXLTreeNodeType.axl_entity_node_part:
						actModule = piAXLTreeNode.ToCommunicationEntity.Module;
						break;
					case AXLTOPOLOGYLib.AXLTreeNodeType.axl_mod_node_part:
						actModule = piAXLTreeNode.ToModule;
						break;
				}
			}
			return actModule;
		}
		#endregion "AXL local"

		#endregion "Private methods"
	}
}
