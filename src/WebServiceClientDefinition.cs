using System;
using System.Xml.Serialization;
using System.Xml;
using System.ComponentModel;
using System.Text;

namespace WebServiceClientGenerator {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("web-service", Namespace="urn:web-service-client-configuration-1.0", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:web-service-client-configuration-1.0")]
    public partial class WebServiceClientDefinition {
        
        private WebServiceClientGroup[] _clientgroupField;
        
        [System.Xml.Serialization.XmlElementAttribute("client-group")]
        public WebServiceClientGroup[] ClientGroups {
            get {
                return this._clientgroupField;
            }
            set {
                this._clientgroupField = value;
            }
        }
        
        /// <summary>
        /// 初始化父型对象的引用
        /// </summary>
        public void Init()
        {
            foreach (WebServiceClientGroup item in _clientgroupField)
            {
                item.Init();
            }
        }

        /// <summary>
        /// 完整输出对象到StringBuilder
        /// </summary>
        public StringBuilder BuiltToString(StringBuilder sb)
        {
            if (sb == null)
                sb = new StringBuilder();
            sb.Append(this.GetType().Name).Append("{");
            sb.Append("ClientGroups=[");
            foreach (WebServiceClientGroup item in _clientgroupField)
            {
                item.BuiltToString(sb).Append(", ");
            }
            sb.Length -= 2;
            sb.Append("]");
            sb.Append("}");
            return sb;
        }

        /// <summary>
        /// 覆盖的输出方法
        /// </summary>
        public override string ToString()
        {
            return BuiltToString(null).ToString();
        }
    }
}
