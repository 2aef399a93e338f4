// Stand-in for Quest's QAITBase library, written from the Litespeed adapter's calls alone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

[assembly: CLSCompliant(true)]

namespace QAITBase
{
    public enum ExecuteResult
    {
        Success,
        Failed
    }

    public enum EnterLicenseResult
    {
        Accepted
    }

    public interface IParams
    {
        String Platform();
        String Feature();
        Boolean BoulderFileValid();
        String Boulderfile();
    }

    public interface IQAITAdapter
    {
        ExecuteResult Execute(IParams LaunchParams);
        Guid GetAdaptorGUID();
        String Describe();
    }

    public interface IQAITLicense
    {
        EnterLicenseResult EnterLicense(string program, string platform, string key, string siteMessage, out Licensing licDetails);
    }

    public class Licensing
    {
        public String HowLicensed;
        public Boolean Visible = true;
        public String LicenseType;

        public Licensing(XmlReader reader)
        {
        }
    }

    public class AdapterDescribe
    {
        public readonly PlatformList Platforms = new PlatformList();

        public String XML
        {
            get
            {
                StringWriter text = new StringWriter();
                XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true });
                writer.WriteStartElement("adapter");
                foreach (Platform platform in this.Platforms)
                {
                    Start(writer, "platform", "name", platform.Name);
                    foreach (Program program in platform.Programs)
                    {
                        Start(writer, "program", "name", program.Name, "version", program.Version.ToString(), "displayName", program.DisplayName, "defaultFeature", program.DefaultFeature, "howLicensed", program.LicensingInfo.HowLicensed, "licenseVisible", XmlConvert.ToString(program.LicensingInfo.Visible), "licenseType", program.LicensingInfo.LicenseType);
                        foreach (Feature feature in program.Features)
                        {
                            Start(writer, "feature", "name", feature.Name, "guid", feature.Guid.ToString(), "displayName", feature.DisplayName, "description", feature.Description, "licensed", feature.Licensed, "needsConnection", XmlConvert.ToString(feature.NeedsConnection));
                            foreach (String parameter in feature.Parameters)
                            {
                                writer.WriteElementString("parameter", parameter);
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.Close();
                return text.ToString();
            }
        }

        private static void Start(XmlWriter writer, String element, params String[] attributes)
        {
            writer.WriteStartElement(element);
            for (int i = 0; i < attributes.Length; i += 2)
            {
                writer.WriteAttributeString(attributes[i], attributes[i + 1]);
            }
        }
    }

    public class PlatformList : List<Platform>
    {
        // added the first time that it is asked for
        public Platform this[String name]
        {
            get
            {
                Platform platform = this.Find(p => p.Name == name);
                if (platform == null)
                {
                    platform = new Platform { Name = name };
                    this.Add(platform);
                }
                return platform;
            }
        }
    }

    public class Platform
    {
        public String Name;
        public readonly ProgramList Programs = new ProgramList();
    }

    public class ProgramList : List<Program>
    {
        public Program Add(String name, Version version)
        {
            Program program = new Program { Name = name, Version = version };
            this.Add(program);
            return program;
        }
    }

    public class Program
    {
        public String Name;
        public Version Version;
        public String DisplayName;
        public String DefaultFeature;
        public readonly Licensing LicensingInfo = new Licensing(null);
        public readonly FeatureList Features = new FeatureList();
    }

    public class FeatureList : List<Feature>
    {
        public Feature Add(String name, Guid guid)
        {
            Feature feature = new Feature { Name = name, Guid = guid };
            this.Add(feature);
            return feature;
        }
    }

    public class Feature
    {
        public String Name;
        public Guid Guid;
        public String DisplayName;
        public String Description;
        public String Licensed;
        public Boolean NeedsConnection;
        public readonly List<String> Parameters = new List<String>();
    }
}
