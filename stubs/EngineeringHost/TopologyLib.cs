// Stand-in for the engineering tool's TopologyLib type library: the project's device topology as
// an in-memory tree read from an XML file. Each <component> element is a component; its other
// child elements are its characteristics (e.g. "root"), whose elements and attributes ("@name")
// are characteristics and simple data. The host opens the file with TopologyClass.Open; every
// topology object created afterwards works on that open project.
using System;
using System.Collections.Generic;
using System.Xml;

namespace TopologyLib
{
    public enum TYPES { SIMPLEDATA, TYPE_RESOURCE, TYPE_COMPONENT }

    public interface IBaseElementProperties3
    {
        int GetID();
        TYPES GetType();
    }

    public interface ICharacteristic3
    {
        ICharacteristic3 AddCharacteristic(TYPES type, string key);
        ICharacteristic3 GetCharacteristicByKey(string key);
    }

    public interface ISimpleData3
    {
        object GetData();
        void SetData(object value);
        IBaseElementProperties3 GetBaseInterface();
        IComponent3 GetParentComponent();
    }

    public interface IComponent3
    {
        IComponent3 GetParentComponent();
        int GetComponentCount();
        /// <summary>Returns the component at the 1-based index and advances the index.</summary>
        IComponent3 GetComponent(ref int index);
        ICharacteristic3 GetCharacteristicInterface();
        IBaseElementProperties3 GetBaseInterface();
    }

    public delegate void LanguageChangedEventHandler(int lLCID);

    public interface ITopology3
    {
        void Initialize();
        void FireControlEvent(int eventClass, int p1, int eventId, object p2, object p3, object p4);
        int IsDirtyProject();
    }

    public interface ITopology4 : ITopology3
    {
        int GetLanguage();
        event LanguageChangedEventHandler LanguageChanged;
    }

    public interface Topology : ITopology4
    {
    }

    public class TopologyClass : Topology
    {
        internal static ProjectModel Current;

        /// <summary>Host: opens a topology file as the current project.</summary>
        public static void Open(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Current = new ProjectModel(doc, file);
        }

        /// <summary>Host: the component of the open project with this name, or null.</summary>
        public static IComponent3 FindComponent(string name)
        {
            XmlElement e = Current.Document.SelectSingleNode("//component[@name='" + name + "']") as XmlElement;
            return e == null ? null : Current.ComponentOf(e);
        }

        /// <summary>Host: writes the project back to its file and marks it saved.</summary>
        public static void Save()
        {
            Current.Document.Save(Current.File);
            Current.Dirty = false;
        }

        /// <summary>Host: the user switched the language; every topology tells its listeners.</summary>
        public static void SetLanguage(int lcid)
        {
            Current.Document.DocumentElement.SetAttribute("language", lcid.ToString());
            if (languageChanged != null)
            {
                languageChanged(lcid);
            }
        }

        private static LanguageChangedEventHandler languageChanged;
        private bool initialized;

        /// <summary>The topology always shows the project open in the tool.</summary>
        internal ProjectModel Project
        {
            get
            {
                if (!initialized || Current == null)
                {
                    throw new InvalidOperationException(initialized ? "No project is open" : "Topology not initialized");
                }
                return Current;
            }
        }

        public void Initialize()
        {
            initialized = true;
        }

        public void FireControlEvent(int eventClass, int p1, int eventId, object p2, object p3, object p4)
        {
            Console.WriteLine("[Topology] control event " + eventClass + "/" + eventId);
        }

        public int IsDirtyProject()
        {
            return Project.Dirty ? 1 : 0;
        }

        public int GetLanguage()
        {
            string lcid = Project.Document.DocumentElement.GetAttribute("language");
            return lcid == "" ? 1033 : int.Parse(lcid);
        }

        public event LanguageChangedEventHandler LanguageChanged
        {
            add { languageChanged += value; }
            remove { languageChanged -= value; }
        }
    }

    /// <summary>
    /// The open project: the XML tree and one wrapper object per node, so that a node keeps its
    /// identity and ID.
    /// </summary>
    internal class ProjectModel
    {
        internal readonly XmlDocument Document;
        internal readonly string File;
        internal bool Dirty;
        private readonly Dictionary<XmlNode, object> wrappers = new Dictionary<XmlNode, object>();
        private int nextId = 100000;

        internal ProjectModel(XmlDocument document, string file)
        {
            Document = document;
            File = file;
        }

        internal int NewId()
        {
            return nextId++;
        }

        internal Component ComponentOf(XmlElement e)
        {
            object w;
            if (!wrappers.TryGetValue(e, out w))
            {
                w = new Component(this, e);
                wrappers[e] = w;
            }
            return (Component)w;
        }

        internal CharacteristicNode NodeOf(XmlNode n)
        {
            if (n == null)
            {
                return null;
            }
            object w;
            if (!wrappers.TryGetValue(n, out w) || !(w is CharacteristicNode))
            {
                w = new CharacteristicNode(this, n);
                if (!(n is XmlElement && n.Name == "component"))
                {
                    wrappers[n] = w;
                }
            }
            return (CharacteristicNode)w;
        }

        /// <summary>The component or node wrapper that has this ID, or null.</summary>
        internal object ById(int id)
        {
            foreach (object w in wrappers.Values)
            {
                if ((w is Component && ((Component)w).GetID() == id) || (w is CharacteristicNode && ((CharacteristicNode)w).GetID() == id))
                {
                    return w;
                }
            }
            return null;
        }

        internal static bool IsComponent(XmlNode n)
        {
            return n is XmlElement && n.Name == "component";
        }
    }

    /// <summary>A characteristic or simple data: one XML element or attribute.</summary>
    internal class CharacteristicNode : ISimpleData3, ICharacteristic3, IBaseElementProperties3
    {
        internal readonly ProjectModel Project;
        internal readonly XmlNode Node;
        private readonly int id;

        internal CharacteristicNode(ProjectModel project, XmlNode node)
        {
            Project = project;
            Node = node;
            id = project.NewId();
        }

        public object GetData()
        {
            if (Node is XmlAttribute)
            {
                return Node.Value;
            }
            string text = "";
            foreach (XmlNode child in Node.ChildNodes)
            {
                if (child is XmlText || child is XmlCDataSection)
                {
                    text += child.Value;
                }
            }
            return text.Trim();
        }

        public void SetData(object value)
        {
            string text = Convert.ToString(value);
            if (Node is XmlAttribute)
            {
                Node.Value = text;
            }
            else
            {
                foreach (XmlNode child in new List<XmlNode>(EnumerateText()))
                {
                    Node.RemoveChild(child);
                }
                Node.PrependChild(Node.OwnerDocument.CreateTextNode(text));
            }
            Project.Dirty = true;
        }

        private IEnumerable<XmlNode> EnumerateText()
        {
            foreach (XmlNode child in Node.ChildNodes)
            {
                if (child is XmlText)
                {
                    yield return child;
                }
            }
        }

        public IBaseElementProperties3 GetBaseInterface()
        {
            return this;
        }

        public IComponent3 GetParentComponent()
        {
            XmlNode n = Node is XmlAttribute ? ((XmlAttribute)Node).OwnerElement : Node.ParentNode;
            while (n != null && !ProjectModel.IsComponent(n))
            {
                n = n.ParentNode;
            }
            return n == null ? null : Project.ComponentOf((XmlElement)n);
        }

        public ICharacteristic3 AddCharacteristic(TYPES type, string key)
        {
            XmlElement e = (XmlElement)Node;
            Project.Dirty = true;
            if (key.StartsWith("@"))
            {
                e.SetAttribute(key.Substring(1), "");
                return Project.NodeOf(e.GetAttributeNode(key.Substring(1)));
            }
            return Project.NodeOf(e.AppendChild(Node.OwnerDocument.CreateElement(key)));
        }

        public ICharacteristic3 GetCharacteristicByKey(string key)
        {
            XmlElement e = Node as XmlElement;
            if (e == null)
            {
                return null;
            }
            if (key.StartsWith("@"))
            {
                return Project.NodeOf(e.GetAttributeNode(key.Substring(1)));
            }
            foreach (XmlNode child in e.ChildNodes)
            {
                if (child is XmlElement && child.Name == key && !ProjectModel.IsComponent(child))
                {
                    return Project.NodeOf(child);
                }
            }
            return null;
        }

        public int GetID()
        {
            return id;
        }

        TYPES IBaseElementProperties3.GetType()
        {
            return TYPES.SIMPLEDATA;
        }

        /// <summary>
        /// The characteristic this node belongs to: the element right below its component.
        /// </summary>
        internal XmlNode CharacteristicRoot()
        {
            XmlNode n = Node is XmlAttribute ? ((XmlAttribute)Node).OwnerElement : Node;
            while (n.ParentNode != null && !ProjectModel.IsComponent(n.ParentNode) && n.ParentNode is XmlElement)
            {
                n = n.ParentNode;
            }
            return n;
        }
    }

    /// <summary>A component: a &lt;component name=".." id=".." type="resource"?&gt; element.</summary>
    internal class Component : IComponent3, IBaseElementProperties3
    {
        internal readonly ProjectModel Project;
        internal readonly XmlElement Element;
        private readonly int id;

        internal Component(ProjectModel project, XmlElement element)
        {
            Project = project;
            Element = element;
            int given;
            id = int.TryParse(element.GetAttribute("id"), out given) ? given : project.NewId();
        }

        internal string Name
        {
            get { return Element.GetAttribute("name"); }
        }

        internal List<Component> Children()
        {
            List<Component> list = new List<Component>();
            foreach (XmlNode child in Element.ChildNodes)
            {
                if (ProjectModel.IsComponent(child))
                {
                    list.Add(Project.ComponentOf((XmlElement)child));
                }
            }
            return list;
        }

        public IComponent3 GetParentComponent()
        {
            return ProjectModel.IsComponent(Element.ParentNode) ? Project.ComponentOf((XmlElement)Element.ParentNode) : null;
        }

        public int GetComponentCount()
        {
            return Children().Count;
        }

        public IComponent3 GetComponent(ref int index)
        {
            List<Component> children = Children();
            if (index < 1 || index > children.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return children[index++ - 1];
        }

        public ICharacteristic3 GetCharacteristicInterface()
        {
            return new CharacteristicNode(Project, Element);
        }

        public IBaseElementProperties3 GetBaseInterface()
        {
            return this;
        }

        public int GetID()
        {
            return id;
        }

        TYPES IBaseElementProperties3.GetType()
        {
            return Element.GetAttribute("type") == "resource" ? TYPES.TYPE_RESOURCE : TYPES.TYPE_COMPONENT;
        }

        /// <summary>The root characteristic's communication entity element, or null.</summary>
        internal XmlElement CommunicationEntity
        {
            get { return Element.SelectSingleNode("root/deviceInfo/device/DeviceManagerObject/communicationEntity") as XmlElement; }
        }

        /// <summary>A dedicated configuration item of the communication entity, or "".</summary>
        internal string GetCfgItem(string type)
        {
            XmlNode item = CommunicationEntity == null ? null : CommunicationEntity.SelectSingleNode("cfgItemList/dedicatedCfgItem[@dedicatedCfgItemType='" + type + "']");
            return item == null ? "" : item.InnerText.Trim();
        }

        internal int GetCfgInt(string type)
        {
            string value = GetCfgItem(type);
            return value == "" ? 0 : int.Parse(value);
        }

        internal void SetCfgItem(string type, string value)
        {
            XmlElement ce = CommunicationEntity;
            XmlElement list = ce.SelectSingleNode("cfgItemList") as XmlElement ?? (XmlElement)ce.AppendChild(ce.OwnerDocument.CreateElement("cfgItemList"));
            XmlElement item = list.SelectSingleNode("dedicatedCfgItem[@dedicatedCfgItemType='" + type + "']") as XmlElement;
            if (item == null)
            {
                item = (XmlElement)list.AppendChild(ce.OwnerDocument.CreateElement("dedicatedCfgItem"));
                item.SetAttribute("dedicatedCfgItemType", type);
            }
            item.InnerText = value;
            Project.Dirty = true;
        }
    }
}
