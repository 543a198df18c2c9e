/*
 * Turns command-line switches into a ParsedArgs object by writing each argument as an XML element
 * and deserializing that XML with XmlSerializer. Create is the only entry point that reads
 * arguments. The bool properties then combine flags in their getters: All implies Schema and
 * Update, and Update implies Sprocs, Views and Patches.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;

namespace ScriptBuddy
{
    /// <summary>
    /// XmlSerializer uses the implicit public parameterless constructor and the public read/write
    /// properties, and each property maps to the element name that Create writes.
    /// </summary>
    [Serializable()]
    public class ParsedArgs
    {
        private string _fileName;
        private string _include;
        private bool _all = false;
        private bool _sprocs = false;
        private bool _views = false;
        private bool _patches = false;
        private bool _schema = false;
        private bool _update = false;
        private bool _help = false;
        private bool _includeCommunity = false;

        public static ParsedArgs Create(string[] args)
        {
            // restructure params to an xml doc and deserialize it into a class
            StringWriter sw = new StringWriter();
            XmlWriter writer = new XmlTextWriter(sw);

            writer.WriteStartElement("ParsedArgs");

            foreach (string arg in args)
            {
                
                // Handles name:value switches, so /file:out.sql becomes the element file with text
                // out.sql. The match is not anchored, so the slash may appear anywhere in the
                // argument.
                string pattern = "/(?<name>.+):(?<val>.+)";
                Match m = Regex.Match(arg, pattern);

                if (m.Success)
                {
                    // we have a match here					
                    string name = m.Groups["name"].Value;
                    string val = m.Groups["val"].Value;
                    writer.WriteElementString(name, val);
                }
                else
                {
                    // Bare switches such as /views become the element views with text true, which
                    // the bool properties read as set. An argument without any slash matches
                    // neither pattern and is dropped.
                    pattern = "/(?<name>.+)";
                    m = Regex.Match(arg, pattern);
                    if (m.Success && arg != "/?")
                    {
                        // we have a match here					
                        string name = m.Groups["name"].Value;
                        writer.WriteElementString(name, "true");
                    }
                    else
                    {
                        // /? is mapped to the help element rather than to an element named ?.
                        if (arg == "/?")
                            writer.WriteElementString("help","true");

                    }
                }
            }

            writer.WriteEndElement();

            // With the arguments /update and /file:out.sql, this reads the XML ParsedArgs,
            // update=true, file=out.sql. Unknown element names are skipped by the serializer, but
            // a bool switch given a non-boolean value such as /all:yes makes Deserialize throw.
            StringReader sr = new StringReader(sw.ToString());
            XmlSerializer serializer = new XmlSerializer(typeof(ParsedArgs));

            return serializer.Deserialize(sr) as ParsedArgs;

        }


        [XmlElement("file")]
        public string File
        {
            get{return _fileName;}
            set{_fileName = value;}
        }

        [XmlElement("include")]
        public string Include
        {
            get{return _include;}
            set{_include = value;}
        }

        [XmlElement("all")]
        public bool All
        {
            get { return _all; }
            set { _all = value; }
        }

        /// <summary>
        /// Sprocs, Views and Patches return true when their own flag or Update is set. Their
        /// setters store only their own field, so setting one to false does not hide a true Update.
        /// </summary>
        [XmlElement("sprocs")]
        public bool Sprocs
        {
                get { return Update || _sprocs; }
                set { _sprocs = value;}
        }

        [XmlElement("views")]
        public bool Views
        {
            get { return Update ||_views; }
            set { _views = value; }
        }

        [XmlElement("patches")]
        public bool Patches
        {
            get {return Update ||  _patches;}
            set { _patches = value;}
        }

        /// <summary>
        /// Schema depends only on All, so /update alone never scripts the schema.
        /// </summary>
        [XmlElement("schema")]
        public bool Schema
        {
            get { return All || _schema; }
            set {_schema = value;}
        }

        [XmlElement("update")]
        public bool Update
        {
            get { return All || _update; }
            set { _update = value; }
        }

        [XmlElement("help")]
        public bool Help
        {
            get { return _help; }
            set { _help = value; }
        }

        [XmlElement("ic")]
        public bool IncludeCommuntity
        {
            get { return _includeCommunity; }
            set { _includeCommunity = value; }
        }

    }
}
