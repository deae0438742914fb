using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace dumpXsd
{
    class XsdDumpRunner
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Anything other than exactly one argument prints the usage text and exits without
            // reading a file.
            if (args.Length == 1)
                new XsdDumpRunner().dumpXsdFile(args[0]);
            else
                Console.WriteLine("Run with one XsdFileName");
        }

        /// <summary>
        /// Reads an Xsd file, then prints its schema to the console window
        /// </summary>
        /// <param name="path">The path of the file.</param>
        private void dumpXsdFile(string path)
        {
            // Create an XmlSchema instance by using the Read method.
            XmlSchema schema = readXSDFile(path);
            dumpSchema(schema);
        }

        private void dumpSchema(XmlSchema schema)
        {
            // Get all the Tables in the Schema
            XmlSchemaElement[] tables = getXmlTables(schema);

            // go through each table
            foreach(XmlSchemaElement table in tables)
            {
                Console.WriteLine(" --- Table {0} ----", table.Name);

                // dump the fields in the table
                XmlSchemaComplexType tableType = table.ElementSchemaType as XmlSchemaComplexType;
                // A table of complex type whose compiled content is a group prints each element
                // of that group as one field; any other table prints no fields.
                XmlSchemaGroupBase fieldinfo = tableType != null ? tableType.ContentTypeParticle as XmlSchemaGroupBase : null;
                if (fieldinfo != null)
                    foreach(XmlSchemaElement element in fieldinfo.Items.OfType<XmlSchemaElement>())
                        Console.WriteLine("  Field: {0}" ,element.Name);

                // go through all the relationships
                foreach(XmlSchemaObject con in table.Constraints)
                {
                    // Only identity constraints (unique, key, keyref) are reported; any other
                    // object is skipped.
                    XmlSchemaIdentityConstraint relationship = con as XmlSchemaIdentityConstraint;
                    if (relationship != null)
                    {
                        //  test various identitys , to work out the type
                        XmlSchemaXPath selector = relationship.Selector;

                        if (relationship is XmlSchemaUnique) Console.WriteLine("  XmlSchemaUnique:{0}", relationship.Name);
                        else if (relationship is XmlSchemaKey) Console.WriteLine("  XmlSchemaKey: {0}", relationship.Name);
                        else if (relationship is XmlSchemaKeyref) Console.WriteLine("  XmlSchemaKeyref: {0}", relationship.Name);

                        // The selector and field paths share one line, which is ended after the
                        // loop.
                        Console.Write("     Selector:{0} -", selector.XPath);
                        foreach(XmlSchemaXPath p in relationship.Fields)
                            Console.Write("{0} ", p.XPath);
                        Console.WriteLine(); 
                    }
                }
            }
        }

        /// <summary>
        /// Extract the component Tables from a schema
        /// </summary>
        /// <param name="schema">The schema containing the DataSet</param>
        /// <returns>A list of tables</returns>
        private XmlSchemaElement[] getXmlTables(XmlSchema schema)
        {
            XmlSchemaObjectCollection elements = schema.Items;
            // Tables come from the schema's global elements. If none is marked as the data set
            // root, the schema's top-level elements are returned as the tables instead.
            XmlSchemaObjectTable tables = schema.Elements;
            foreach (XmlSchemaObject element in tables.Values)
            {
                // Cast as an XmlSchemaElement from here onwards
                if(isXsdDataSetElement(element))
                {
                    // Cast as an XmlSchemaComplxType
                    XmlSchemaComplexType type = ((XmlSchemaElement)element).SchemaType as XmlSchemaComplexType;
                    // The particle of the complex type is an XmlSchemaGroupBase
                    XmlSchemaGroupBase tableinfo = (XmlSchemaGroupBase)type.Particle;
                    // The tables are the child elements of the root's sequence or choice. The loop
                    // stops at the first root element found.
                    elements = tableinfo.Items;
                    break;
                }
            }
            // Convert the collection's elements to an array, leaving out annotations and types
            return elements.OfType<XmlSchemaElement>().ToArray();
        }


        /// <summary>
        /// Checks that an element is the root element of a Dataset
        /// </summary>
        /// <param name="element">The XmlSchemaObject element</param>
        /// <returns>
        /// true if the element is a root element of a dataset, false otherwise.
        /// A dataset root element is an XmlSchemaElement which has the unhandled attribute "msdata:IsDataSet" = "true"
        /// </returns>
        private bool isXsdDataSetElement(XmlSchemaObject element)
        {
            XmlSchemaElement elem;
            
            if (element is XmlSchemaElement)
            {
                elem = (XmlSchemaElement)element;
                if (elem.UnhandledAttributes != null) 
                {
                    // Check for the custom extensions hat indicate root element of a dataset
                    foreach (XmlAttribute xa in elem.UnhandledAttributes)
                    {                        
                        // Lowercasing both sides makes the match case-insensitive. The attribute
                        // name is compared with its prefix, so the root must use the prefix
                        // msdata.
                        if (xa.Name.ToLowerInvariant() == "msdata:isdataset" && xa.Value.ToLowerInvariant() == "true")
                            return true;
                    }
                }
             }
             return false;
        }


        /// <summary>
        /// Reads an Xsd file into an XmlSchema object.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>
        /// An XmlSchema object initialized with the Xsd schema.
        ///</returns>
        /// <exception cref="XmlSchemaException">Thrown when the XSD file is not a valid schema</exception>
        private XmlSchema readXSDFile(string fileName)
        {
            XmlSchema schema;
            // FileMode.Open requires the file to exist already. A missing path throws instead of
            // creating a file.
            using (FileStream file = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Parse;
                // With no resolver, external entities, DTDs and includes are not fetched. Only a
                // DTD written inline in the file can be parsed.
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(file, settings))
                {
                    // Without a validation handler, schema errors are thrown as XmlSchemaException
                    // instead of being reported and skipped.
                    schema = XmlSchema.Read(reader, null);
                }
                // Compiling fills schema.Elements, where the DataSet root is looked for.
                XmlSchemaSet set = new XmlSchemaSet();
                set.Add(schema);
                set.Compile();
            }
            return schema;
        }
    }
}
