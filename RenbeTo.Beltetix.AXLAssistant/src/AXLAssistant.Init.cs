using System;

namespace RenbeTo.Beltetix.AXL.Assistant
{
	/// <summary>
	/// Connects the singleton to the host's topology.
	/// </summary>
	internal partial class AXLAssistant
	{
		/// <summary>
		/// Counted against Term: only the first call sets up the XPath access, the INTERBUS and
		/// IP views and the language; later calls only count.
		/// </summary>
		internal void Init(TopologyLib.Topology topology)
		{
			try
			{
				nInitCalls++;
				if (nInitCalls > 1)
				{
					return;
				}

				m_Topology = topology;
				xPathClass = new TOPOLOGYXPATHLib.XPathClass();
				xPathClass.Init(topology);

				if (m_AXLTopology == null)
				{
					m_AXLTopology = new AXLTOPOLOGYLib.AXLTopologyClass();
				}
				if (m_IBSTopology == null)
				{
					m_IBSTopology = new IBSTOPOLOGYLib.IBSTopologyClass();
				}
				if (m_IPTopology == null)
				{
					m_IPTopology = new IPPNIOTOPOLOGYLib.IPTopologyClass();
				}
				m_IBSTopology.Init(topology);
				bMustTermIBSTop = true;
				m_IPTopology.Init(m_IBSTopology);
				bMustTermIPTop = true;

				topology.LanguageChanged -= topology_LanguageChanged;
				topology.LanguageChanged += topology_LanguageChanged;
				SetLocaleID(topology.GetLanguage());
			}
			catch (Exception e)
			{
				logger.Error(e);
			}
		}
	}
}
