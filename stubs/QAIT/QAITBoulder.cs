// Stand-in for Quest's QAITBoulder library, written from the Litespeed adapter's calls alone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using QAITBoulder.AdditionalContexts;
using QAITBoulder.ConnectionProfiles;

namespace QAITBoulder
{
    public class BoulderClass
    {
        public readonly QAITContext QAITContext = new QAITContext();
        public readonly AdditionalContext AdditionalContext = new AdditionalContext();

        public static BoulderClass GetBoulderFromFile(String path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            BoulderClass boulder = new BoulderClass();
            foreach (XmlElement element in document.DocumentElement.SelectNodes("*"))
            {
                if (element.Name == "context")
                {
                    boulder.AdditionalContext.Values[element.GetAttribute("name")] = element.InnerText;
                }
                else if (element.Name == "SQLServerConnectionProfile")
                {
                    boulder.QAITContext.ConnectionProfiles.Add(new SQLServerConnectionProfile { Server = element.GetAttribute("Server"), Login_Name = element.GetAttribute("Login_Name"), Windows_authentication = element.GetAttribute("Windows_authentication") == "true" });
                }
                else
                {
                    // a profile of another kind
                    boulder.QAITContext.ConnectionProfiles.Add(element);
                }
            }
            return boulder;
        }
    }

    public class QAITContext
    {
        public readonly ArrayList ConnectionProfiles = new ArrayList();
    }
}

namespace QAITBoulder.ConnectionProfiles
{
    public class SQLServerConnectionProfile
    {
        public String Server;
        public String Login_Name;
        public Boolean Windows_authentication;
    }
}

namespace QAITBoulder.AdditionalContexts
{
    public class AdditionalContext
    {
        internal readonly Dictionary<String, Object> Values = new Dictionary<String, Object>();

        public Object GetContextByName(String name)
        {
            Object value;
            this.Values.TryGetValue(name, out value);
            return value;
        }
    }
}
