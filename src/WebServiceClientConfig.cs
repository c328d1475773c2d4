using System;
using System.Text;
using System.Xml.Serialization;

using System.CodeDom.Compiler;


namespace WebServiceClientGenerator {
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:web-service-client-configuration-1.0")]
    [XmlRootAttribute("web-service", Namespace="urn:web-service-client-configuration-1.0", IsNullable=false)]
    public class WebServiceClientConfig : IWebServiceConfig {
        
        private WebServiceClientGroup[] _clientgroupField;

        /// <remarks/>
        [XmlElementAttribute("client-group")]
        public WebServiceClientGroup[] ClientGroups {
            get {
                return this._clientgroupField;
            }
            set {
                this._clientgroupField = value;
            }
        }

        #region helper functions

        public void Init()
        {
            foreach(WebServiceClientGroup group in _clientgroupField )
            {
                group.Init();
            }
        }

        public StringBuilder BuiltToString(StringBuilder sb)
        {
            if (sb == null) sb = new StringBuilder();

            sb.Append(GetType().Name).Append("{ClientGroups=[");
            foreach (WebServiceClientGroup group in _clientgroupField)
            {
                group.BuiltToString(sb).Append(", ");
            }
            sb.Length -= 2;
            sb.Append("]}");

            return sb;
        }

        public override string ToString()
        {
            return BuiltToString(null).ToString();
        }

        public static WebServiceClientConfig Load(string xmlFilePath)
        {
            using (System.IO.FileStream stream = System.IO.File.OpenRead(xmlFilePath))
            {
                WebServiceClientConfig config = Load(System.Xml.XmlReader.Create(stream));

                stream.Close();

                return config;
            }
        }

        public static WebServiceClientConfig Load(System.Xml.XmlReader reader)
        {
            XmlSerializer ser = new XmlSerializer(typeof(WebServiceClientConfig));
            WebServiceClientConfig config = (WebServiceClientConfig)ser.Deserialize(reader);

            config.Init();
            return config;
        }

        #endregion

        #region IWebServiceConfig Members

        [XmlIgnore]
        public System.Collections.Generic.IEnumerable<IWebServiceGroupConfig> Groups
        {
            get { return _clientgroupField; }
        }

        #endregion
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:web-service-client-configuration-1.0")]
    public class WebServiceClientGroup : IWebServiceGroupConfig {
        private string _xmlnamespaceField="http://tempuri.org/";
        
        private WebServiceClient[] _clientField;
        
        private string _namespaceField;
        
        /// <remarks/>
        [XmlElementAttribute("client")]
        public WebServiceClient[] Clients {
            get {
                return this._clientField;
            }
            set {
                this._clientField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute("namespace")]
        public string ClientNamespace {
            get {
                return this._namespaceField;
            }
            set {
                this._namespaceField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute("xml-namespace")]
        public string XmlNamespace {
            get {
                return this._xmlnamespaceField;
            }
            set {
                this._xmlnamespaceField = value;
            }
        }

        #region helper functions

        public void Init()
        {
            if (string.IsNullOrEmpty(XmlNamespace))
            {
                throw new InvalidOperationException("xml-namespace must not be empty for client-group with namespace" + ClientNamespace);
            }
            foreach (WebServiceClient webClient in _clientField)
            {
                webClient.Init(XmlNamespace);
            }
        }

        public StringBuilder BuiltToString(StringBuilder sb)
        {
            if (sb == null) sb = new StringBuilder();

            sb.Append(GetType().Name).Append("{Namespace=\"")
                    .Append(ClientNamespace)
                    .Append("\", XmlNamespace=\"")
                    .Append(XmlNamespace)
                    .Append("\", Clients=[");
            foreach (WebServiceClient client in _clientField)
            {
                client.BuiltToString(sb).Append(", ");
            }
            sb.Length -= 2;
            sb.Append("]}");
            return sb;
        }

        public override string ToString()
        {
            return BuiltToString(null).ToString();
        }

        #endregion

        #region IWebServiceGroupConfig Members

        [XmlIgnore]
        public System.Collections.Generic.IEnumerable<IWebServiceClassConfig> Classes
        {
            get { return _clientField; }
        }

        #endregion
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:web-service-client-configuration-1.0")]
    public class WebServiceClient : IWebServiceClassConfig {
        
        private string[] _interfaceField;
        
        private string _classnameField;
        
        private string _xmlnamespaceField;

        private Type[] _interface;
        
        /// <remarks/>
        [XmlElementAttribute("interface")]
        public string[] InterfaceNames {
            get {
                return this._interfaceField;
            }
            set {
                this._interfaceField = value;
            }
        }

        [XmlIgnore]
        public System.Collections.Generic.ICollection<Type> Interfaces
        {
            get { return _interface; }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute("class-name")]
        public string ClientClassName {
            get {
                return this._classnameField;
            }
            set {
                this._classnameField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute("xml-namespace")]
        public string XmlNamespace {
            get {
                return this._xmlnamespaceField;
            }
            set {
                this._xmlnamespaceField = value;
            }
        }

        #region helper functions

        public void Init(string xmlNamespace)
        {
            InitNameSpace(xmlNamespace);

            var list = new System.Collections.Generic.List<Type>(InterfaceNames.Length);
            foreach (string interfaceName in InterfaceNames)
            {
                Type intfType = Type.GetType(interfaceName, true);
                if (!intfType.IsInterface)
                {
                    throw new TypeLoadException(string.Format("Unable to load interface {0} for client {1}. Loaded non-interface type: {2}.",
                                                                interfaceName, ClientClassName, intfType));
                }
                if(!list.Contains(intfType))
                    list.Add(intfType);
            }
            _interface = list.ToArray();
        }

        public StringBuilder BuiltToString(StringBuilder sb)
        {
            if (sb == null) sb = new StringBuilder();

            sb.Append(GetType().Name).Append("{ClassName=\"")
                    .Append(ClientClassName)
                    .Append("\", XmlNamespace=\"")
                    .Append(XmlNamespace)
                    .Append("\", Interfaces=[");
            foreach (string item in _interfaceField)
            {
                sb.Append('"').Append(item).Append("\", ");
            }
            sb.Length -= 2;
            sb.Append("]}");

            return sb;
        }

        public override string ToString()
        {
            return BuiltToString(null).ToString();
        }

        private void InitNameSpace(string xmlNamespace)
        {
            if(string.IsNullOrEmpty(_xmlnamespaceField))
            {
                _xmlnamespaceField = xmlNamespace;
            }
            if(_xmlnamespaceField.IndexOf(':')!=-1) return;
            
            //xmlNamespace changes: supports a new configuration by "#"
            if (_xmlnamespaceField.Equals("#") || _xmlnamespaceField.Equals("#class-name"))
            {
                _xmlnamespaceField = ClientClassName;
            }
            if(!xmlNamespace.EndsWith("/"))xmlNamespace+="/";
            _xmlnamespaceField = xmlNamespace + _xmlnamespaceField;
        }

        #endregion
    }
}
