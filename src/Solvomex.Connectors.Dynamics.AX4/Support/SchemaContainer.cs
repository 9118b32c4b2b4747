/*
 * Wraps an XmlSchema together with a type name and a root namespace. The schema is written out as
 * text the first time Content is read, and a file name is built from the two names.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml.Schema;

    public class SchemaContainer
    {
        #region Fields

        private string _content;

        #endregion Fields

        #region Constructors

        public SchemaContainer()
        {
        }

        #endregion Constructors

        #region Properties

        public string Content
        {
            get
            {
                // The text is built lazily and cached. If nothing has been cached and no schema is
                // set, Content returns null.
                if (String.IsNullOrWhiteSpace(_content))
                {
                    if (this.XmlSchema != null)
                    {
                        var sb = new StringBuilder();
                        var stringWriter = new StringWriter(sb);
                        this.XmlSchema.Write(stringWriter);

                        // StringWriter declares utf-16 in the XML declaration. The replacement
                        // covers only the text from index 0 up to the "?>", so encoding names
                        // elsewhere in the schema are left alone. If "?>" is absent, IndexOf
                        // returns -1, the count becomes 0, and nothing is replaced.
                        this._content = sb.Replace("utf-16", "utf-8", 0, sb.ToString().IndexOf("?>") + 1).ToString();
                    }
                }
                return _content;
            }
        }

        public string FileName
        {
            get
            {
                // For example, TypeName "Order" and RootNamespace "urn:x" give "Order_urn:x.xsd".
                // The namespace is used exactly as given.
                return this.TypeName + "_" + this.RootNamespace + ".xsd";
            }
        }

        public string RootNamespace { get; set; }

        public XmlSchema XmlSchema { get; set; }

        public string TypeName { get; set; }

        #endregion Properties
    }
}
