/*
 * Loads named graph templates from an XML file into a case-insensitive dictionary and, if asked,
 * keeps that dictionary current by watching the file. Each child element of the root that has a
 * Name attribute becomes one GraphTemplate, built from its trimmed inner text. When watching, a
 * change, creation or rename of the file reloads it. A successful read replaces the whole
 * dictionary at once, and a failed read keeps the previous one. TryGetTemplate therefore sees
 * either the old or the new dictionary, each fully built before it is published.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ExitGames.Logging;

namespace ExitGames.Counter.Service.Graphs
{
    public class GraphTemplateFactory
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly string configFileName;

        private readonly string configFilePath;

        /// <summary>
        /// Null unless watchForChanges was true; only its events call ReloadFromConfig.
        /// </summary>
        private readonly FileSystemWatcher fileWatcher;

        /// <summary>
        /// Replaced as a whole on reload rather than edited in place, so lookups need no lock.
        /// </summary>
        private Dictionary<string, GraphTemplate> templates;

        public GraphTemplateFactory(string configurationFilePath, bool watchForChanges)
        {
            if (Log.IsInfoEnabled)
            {
                Log.InfoFormat("Initalizing graph templates from {0}", configurationFilePath);
            }

            // The full path is used for reading the file and finding the watched directory; the
            // bare file name serves as the watcher's filter.
            this.configFilePath = Path.GetFullPath(configurationFilePath);
            this.configFileName = Path.GetFileName(configurationFilePath);
            // A missing or unreadable file at startup leaves an empty dictionary, so every lookup
            // fails until a later reload succeeds.
            this.templates = this.TryReadConfigFile() ?? new Dictionary<string, GraphTemplate>(StringComparer.InvariantCultureIgnoreCase);

            if (watchForChanges)
            {
                string directory = Path.GetDirectoryName(this.configFilePath);
                this.fileWatcher = new FileSystemWatcher(directory, this.configFileName);
                this.fileWatcher.Changed += this.OnConfigFileChanged;
                this.fileWatcher.Created += this.OnConfigFileCreated;
                this.fileWatcher.Renamed += this.OnConfigFileRenamed;
                this.fileWatcher.EnableRaisingEvents = true;
            }
        }

        public bool TryGetTemplate(string name, out GraphTemplate template)
        {
            return this.templates.TryGetValue(name, out template);
        }

        private Dictionary<string, GraphTemplate> TryReadConfigFile()
        {
            try
            {
                if (!File.Exists(this.configFilePath))
                {
                    Log.WarnFormat("Configuartion file not found: {0}", this.configFilePath);
                    return null;
                }

                var xmlnDoc = new XmlDocument();
                // FileShare.ReadWrite lets the read go ahead while another process still has the
                // file open for writing.
                using (FileStream stream = new FileStream(this.configFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    xmlnDoc.Load(stream);
                }

                if (xmlnDoc.DocumentElement == null)
                {
                    Log.WarnFormat("Root element is missing in configuration file: {0}", this.configFilePath);
                    return null;
                }

                var templateDictionary = new Dictionary<string, GraphTemplate>(StringComparer.InvariantCultureIgnoreCase);
                // i counts every child node, including comments and whitespace, so the position in
                // the warnings is a child-node index, not an element count.
                for (int i = 0; i < xmlnDoc.DocumentElement.ChildNodes.Count; i++)
                {
                    var xmlNode = xmlnDoc.DocumentElement.ChildNodes[i];
                    if (xmlNode.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    // read
                    var element = (XmlElement)xmlNode;

                    if (!element.HasAttribute("Name"))
                    {
                        Log.WarnFormat(
                            "Invalid element in configuration file at position {0}: Name attribute is missing", i);
                        continue;
                    }

                    var name = element.Attributes["Name"].Value;
                    // Names compare case-insensitively, so "Cpu" after "cpu" counts as a
                    // duplicate; the first element with a name wins and later ones are skipped
                    // with a warning.
                    if (templateDictionary.ContainsKey(name))
                    {
                        Log.WarnFormat(
                            "Invalid element in configuration file at position {0}: Duplicate name {1}", i, name);
                        continue;
                    }

                    // InnerText also includes the text of any nested elements.
                    var template = element.InnerText;
                    template = template.Trim();

                    // remove new lines
                    template = template.Replace(Environment.NewLine, string.Empty);

                    // add to dictionary
                    var graphTemplate = new GraphTemplate(template);
                    templateDictionary.Add(name, graphTemplate);
                }

                return templateDictionary;
            }
            catch (Exception e)
            {
                // Any exception, such as malformed XML, is logged and turned into null, so callers
                // keep their current templates.
                Log.Error(string.Format("Failed to read graph configuration file: {0}", this.configFilePath), e);
                return null;
            }
        }

        #region

        private void OnConfigFileChanged(object sender, FileSystemEventArgs e)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Config file changed");
            }

            this.ReloadFromConfig();
        }

        /// <summary>
        /// Reloads only when the file now has the configured name; renaming it away leaves the
        /// loaded templates in place.
        /// </summary>
        private void OnConfigFileRenamed(object sender, RenamedEventArgs e)
        {
            if (string.Equals(e.Name, this.configFileName, StringComparison.OrdinalIgnoreCase))
            {
                this.ReloadFromConfig();
            }
        }

        private void OnConfigFileCreated(object sender, FileSystemEventArgs e)
        {
            this.ReloadFromConfig();
        }

        /// <summary>
        /// Events are switched off during the read, and a version snapshot is taken before it; if
        /// the file's version differs afterwards, the method calls itself again until two snapshots
        /// match.
        /// </summary>
        private void ReloadFromConfig()
        {
            this.fileWatcher.EnableRaisingEvents = false;
            string version = this.GetConfigFileVersion();

            Dictionary<string, GraphTemplate> newTemplateDictionary = this.TryReadConfigFile();

            if (newTemplateDictionary != null)
            {
                // Publishes the fully built dictionary in one atomic swap; when the read failed,
                // the old templates stay.
                System.Threading.Interlocked.Exchange(ref this.templates, newTemplateDictionary);
            }

            this.fileWatcher.EnableRaisingEvents = true;

            // a save that went on while events were off raised none, so it is read now
            if (this.GetConfigFileVersion() != version)
            {
                this.ReloadFromConfig();
            }
        }

        private string GetConfigFileVersion()
        {
            var file = new FileInfo(this.configFilePath);
            // Combines the last write time in ticks with the size, e.g. 1000 ticks and 2048 bytes
            // give "1000/2048"; a missing file gives null, so deleting or recreating the file also
            // counts as a change.
            return file.Exists ? file.LastWriteTimeUtc.Ticks + "/" + file.Length : null;
        }

        #endregion
    }
}
