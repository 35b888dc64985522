/*
 * Holds an AI personality definition whose data is a flat list of multipliers read from a nested
 * Multipliers element. ReadXml consumes the element's children one at a time through the recursive
 * ReadElement. ReadElement turns every leaf element that holds text into a Multiplier, keyed by
 * the slash-joined element names below Multipliers, and keeps the text unparsed. Reading errors
 * are logged instead of thrown, and writing is not supported.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class AIPersonalityDefinition : DatatableElement
{
    #region Life cycle
    public AIPersonalityDefinition()
    {
    }
    #endregion
    #region DataSerialization
    [XmlElement]
    public MultipliersContainer Multipliers { get; set; }
    #endregion

    public class MultipliersContainer : System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Filled in document order; a repeated path gets one entry per occurrence.
        /// </summary>
        public List<Multiplier> Values = new List<Multiplier>();
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                reader.ReadStartElement("Multipliers");
                    reader.MoveToContent();
                    while (reader.Name != "Multipliers")
                    {
                        this.ReadElement(reader, string.Empty);
                    }

                    reader.ReadEndElement();
            }
            catch (Exception e)
            {
                // A failure anywhere below is logged with the node the reader stopped on;
                // multipliers read before it stay in Values.
                Diagnostics.LogError("[Personality] ReadElement : Exception while reading the parameters at element '{0}', Exception {1}\n{2}", reader.Name, e.Message, e.StackTrace);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        private void ReadElement(XmlReader reader, string path)
        {
            reader.MoveToContent();
            // An empty element such as <Orb/> is skipped and adds no multiplier.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                reader.MoveToContent();
                return;
            }

            // The path is built per call and passed down by value, so siblings do not see each
            // other's names. Inside <AI><Orb>2</Orb></AI>, the call for AI builds "AI" and its
            // child builds "AI/Orb" with modifier "2".
            if (string.IsNullOrEmpty(path) == false)
            {
                path += '/';
            }

            path += reader.Name;
            reader.ReadStartElement();
            reader.MoveToContent();
            if (reader.NodeType == XmlNodeType.Text)
            {
                this.Values.Add(new Multiplier(path, reader.Value));
                reader.Skip();
                reader.MoveToContent();
            }
            else if (reader.NodeType == XmlNodeType.Element)
            {
                while (reader.NodeType == XmlNodeType.Element)
                {
                    // A failure in one child is logged and the loop goes on with whatever node
                    // follows.
                    try
                    {
                        reader.MoveToContent();
                        this.ReadElement(reader, path);
                        reader.MoveToContent();
                    }
                    catch (Exception e)
                    {
                        Diagnostics.LogError("[Personality] ReadElement : Exception while reading the node " + path + " Exception " + e.Message + "\n" + e.StackTrace);
                    }
                }
            }

            reader.MoveToContent();
            reader.ReadEndElement();
            reader.MoveToContent();
        }
        
        /// <summary>
        /// Key and raw text of one leaf; Personality.UpdatePersonality later parses the text as a
        /// float or a bool, or keeps it as a string.
        /// </summary>
        public class Multiplier
        {
            public Multiplier(StaticString path, string modifier)
            {
                this.Key = path;
                this.Modifier = modifier;
            }
            [XmlIgnore]
            public StaticString Key { get; set; }

            [XmlIgnore]
            public string Modifier { get; set; }
        }
    }
    
}
