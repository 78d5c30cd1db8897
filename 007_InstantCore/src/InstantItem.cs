namespace InstantCore
{
    using InstantCore.Features;
    using InstantCore.Workflow;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    /// <summary>
    /// Class InstantItem.
    /// </summary>
    public class InstantItem : InstantObject
    {
        /// <summary>
        /// The directory prefix.
        /// </summary>
        public const string DIRECTORY_PREFIX = "ITM_";
        /// <summary>
        /// The icon
        /// </summary>
        public static object Icon;
        /// <summary>
        /// The link icon
        /// </summary>
        public static object LinkIcon;
        /// <summary>
        /// The event icon
        /// </summary>
        public static object EventIcon;
        /// <summary>
        /// Gets or sets the foreign identifier.
        /// </summary>
        /// <value>The foreign identifier.</value>
        public string ForeignId { get; set; }
        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Label { get; set; }  // title to shows
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public string Options { get; set; }
        /// <summary>
        /// Gets or sets the related identifier.
        /// </summary>
        /// <value>The related identifier.</value>
        public int RelatedId { get; set; } // id in table
        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public string TableName { get; set; } // table name
        /// <summary>
        /// Gets or sets the keywords.
        /// </summary>
        /// <value>The keywords.</value>
        [JsonIgnore]
        public List<string> Keywords { get; set; }
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public State State { get; set; }
        /// <summary>
        /// Gets or sets the medias.
        /// </summary>
        /// <value>The medias.</value>
        public List<InstantMedia> Medias { get; set; } = new List<InstantMedia>();
        /// <summary>
        /// Gets or sets the slideshows.
        /// </summary>
        /// <value>The slideshows.</value>
        [JsonIgnore]
        public List<InstantSlideshow> Slideshows { get; set; } = new List<InstantSlideshow>();
        /// <summary>
        /// Gets or sets the features.
        /// </summary>
        /// <value>The features.</value>
        public List<dynamic> Features { get; set; } = new List<dynamic>();
        /// <summary>
        /// Gets or sets the commands.
        /// </summary>
        /// <value>The commands.</value>
        public List<InstantCommand> Commands { get; set; } = new List<InstantCommand>();
        /// <summary>
        /// Gets or sets the zones.
        /// </summary>
        /// <value>The zones.</value>
        public List<InstantZone> Zones { get; set; } = new List<InstantZone>();
        /// <summary>
        /// Initializes a new instance of the <see cref="InstantItem"/> class.
        /// </summary>
        public InstantItem()
        {
            // TableName starts empty rather than null.
            TableName = "";
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="InstantItem"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public InstantItem(InstantItem item)
        {
            Oid = item.Oid;

            Label = item.Label;
            Description = item.Description;
            Options = item.Options;
            ForeignId = item.ForeignId;

            OrderIndex = item.OrderIndex;
            Thumbnail = item.Thumbnail;
            Medias = new List<InstantMedia>(item.Medias);
            RelatedId = item.RelatedId;
            TableName = item.TableName;
            if (item.Features != null)
                Features = new List<dynamic>(item.Features);
            // Commands and Zones are shared with the source item, while Medias, Features and
            // Keywords get new lists holding the same elements.
            Commands = item.Commands;
            Zones = item.Zones;
            if (item.Keywords != null)
                Keywords = new List<string>(item.Keywords);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="InstantItem"/> class.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="iconVisibility">The icon visibility.</param>
        /// <param name="orderIndex">Index of the order.</param>
        public InstantItem(string label, IconVisibility iconVisibility = IconVisibility.Visible, int? orderIndex = null)
        {
            Label = label;
            TableName = "";
            // Without an explicit order index, the item gets 1.
            OrderIndex = orderIndex == null ? 1 : (int)orderIndex;
            IconVisibility = iconVisibility;
        }
        /// <summary>
        /// Determines whether this instance is link.
        /// </summary>
        /// <param name="cLinkCommand">The c link command.</param>
        /// <returns><c>true</c> if this instance is link; otherwise, <c>false</c>.</returns>
        public bool IsLink(out InstantCommand cLinkCommand)
        {
            cLinkCommand = null;
            if (Commands == null)
                GetCommands();

            // An empty list is reloaded from Options once more before the item is treated as
            // having no commands.
            if (Commands.Count < 1)
                GetCommands();
            if (Commands.Count < 1)
                return false;

            cLinkCommand = Commands.Find(prop => (prop.Command == "GOTO_ITEM" || prop.Command == "GOTO_SECTION" || prop.Command == "GOTO_DRADARIX"));
            if (cLinkCommand != null)
                return true;

            return false;
        }
        /// <summary>
        /// Resolves the linked object.
        /// </summary>
        /// <param name="dradarix">The dradarix.</param>
        /// <param name="obj">The object.</param>
        /// <returns>InstantStatus.</returns>
        public InstantStatus ResolveLinkedObject(DradarixObj dradarix, out InstantObject obj)
        {
            obj = null;
            InstantCommand cLinkCommand;
            if (!IsLink(out cLinkCommand))
                return InstantStatus.FAILED;

            switch (cLinkCommand.Command)
            {
                case "GOTO_ITEM":
                    InstantItem item = null;
                    // The target id is read from the first command parameter as an integer; a
                    // missing parameter or non-numeric text throws here rather than returning a
                    // status.
                    InstantResult findItemResult = dradarix.FindItem(Int32.Parse(cLinkCommand.Params[0].ToString()), out item);
                    if (findItemResult.Status != InstantStatus.SUCCESS)
                        return findItemResult.Status;
                    obj = item;
                    break;
                case "GOTO_SECTION":
                    InstantSection section;
                    int sectionId = Int32.Parse(cLinkCommand.Params[0].ToString());
                    var findSectionResult = dradarix.FindSection(sectionId, out section, true);
                    if (findSectionResult.Status != InstantStatus.SUCCESS)
                        return findSectionResult.Status;
                    obj = section;
                    break;
                // GOTO_DRADARIX counts as a link in IsLink but has no case here, so it returns
                // SUCCESS with obj still null.
                default: break;
            }
            return InstantStatus.SUCCESS;
        }
        /// <summary>
        /// Determines whether this instance has medias.
        /// </summary>
        public bool HasMedias()
        {
            bool hasmedias = false;
            // The thumbnail is counted as one of Medias. For example, a thumbnail plus one media
            // gives false, while no thumbnail and one media gives true.
            if (Thumbnail != null && Medias.Count > 1)
                hasmedias = true;
            else if (Thumbnail == null && Medias.Count > 0)
                hasmedias = true;
            // A description with visible text is enough on its own, so GetMedias may return an
            // empty list rather than null.
            if (HasDescription())
                hasmedias = true;
            return hasmedias;

        }
        /// <summary>
        /// Gets the medias.
        /// </summary>
        public List<InstantMedia> GetMedias()
        {
            if (!HasMedias())
                return null;

            var medias = new List<InstantMedia>();
            medias.AddRange(Medias);
            if (Thumbnail != null)
                medias.RemoveAll(prop => prop.Equals(Thumbnail));

            return medias;
        }
        /// <summary>
        /// Gets the slideshows.
        /// </summary>
        public List<InstantSlideshow> GetSlideshows()
        {
            if (!HasMedias())
                return null;

            // Only medias with a non-zero Group belong to a slideshow; Group 0 means a plain
            // media.
            var slideMedias = Medias.FindAll(prop => prop.Group != 0);
            if (slideMedias.Count > 0)
            {
                // One slideshow is built per distinct Group value, in the order the groups first
                // appear in Medias.
                slideMedias.GroupBy(prop => prop.Group).Select(prop => prop.ToList()).ToList().ForEach(group =>
                {
                    List<InstantSlide> slides = new List<InstantSlide>();
                    List<InstantMedia> audios = new List<InstantMedia>();
                    foreach (var media in group)
                    {
                        // Within a group, only Slide and SlideSound medias are used; any other
                        // type in the group is dropped when the group is removed below.
                        if (media.Type == MediaType.Slide)
                            slides.Add(new InstantSlide(media));
                        if (media.Type == MediaType.SlideSound)
                        {
                            // The sound is copied and retyped as Audio, so the grouped media keeps
                            // its SlideSound type.
                            var audio = new InstantMedia(media);
                            audio.Type = MediaType.Audio;
                            audios.Add(audio);
                        }
                    }
                    // Slideshows is appended to, not rebuilt, so results from earlier calls stay
                    // in the list.
                    Slideshows.Add(new InstantSlideshow(slides, audios));
                });

                // Grouped medias are taken out of Medias, so a second call finds no groups and
                // returns the slideshows already built.
                Medias.RemoveAll(prop => prop.Group != 0);
            }

            return Slideshows;
        }
        /// <summary>
        /// Determines whether this instance has description.
        /// </summary>
        public bool HasDescription()
        {
            if (String.IsNullOrEmpty(Description))
                return false;

            return !String.IsNullOrWhiteSpace(GetClearDescription());
        }
        /// <summary>
        /// Gets the clear description.
        /// </summary>
        public string GetClearDescription()
        {
            // Without the Singleline option, "." does not cross a line break, so only style blocks
            // that open and close on one line are removed. The match is greedy and runs to the
            // last closing tag on that line.
            var removecss = Regex.Replace(Description, @"<style>.*</style>", "");
            var stripped = Regex.Replace(removecss, @"<[^>]*>", "");
            // Newlines become spaces after tags are stripped and before entities are decoded. For
            // example, "<p>a&amp;b</p>\n" gives "a&b ".
            return WebUtility.HtmlDecode(stripped.Replace("\n", " "));
        }
        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="cLinkCommand">The c link command.</param>
        /// <returns><c>true</c> if exist this command, <c>false</c> otherwise.</returns>
        public bool GetCommand(string command, out InstantCommand cLinkCommand)
        {
            cLinkCommand = null;
            if (Commands == null)
                GetCommands();

            if (Commands.Count < 1)
                GetCommands();
            if (Commands.Count < 1)
                return false;

            cLinkCommand = Commands.Find(prop => (prop.Command == command));
            if (cLinkCommand != null)
                return true;

            return false;
        }
        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns><c>true</c> if exist this command, <c>false</c> otherwise.</returns>
        public bool HasCommand(string command)
        {
            if (Commands == null)
                GetCommands();

            if (Commands.Count < 1)
                GetCommands();
            if (Commands.Count < 1)
                return false;

            return Commands.Find(prop => (prop.Command == command)) != null;
        }
        /// <summary>
        /// Gets the feature.
        /// </summary>
        /// <param name="featureType">Type of the feature.</param>
        /// <param name="feature">The feature.</param>
        /// <returns>InstantResult.</returns>
        public InstantResult GetFeature(Type featureType, out InstantFeature feature)
        {
            var result = new InstantResult();
            result.Status = InstantStatus.NO_ITEM_FIND;
            feature = null;
            try
            {
                string className = featureType.Name;
                if (Features == null)
                    return result;
                foreach (var currentfeature in Features)
                {
                    // When several features share the name, the last match wins.
                    if (currentfeature.Name == className)
                    {
                        // Binding is the only feature name converted to its own subtype; every
                        // other name becomes a plain InstantFeature.
                        if (currentfeature is InstantFeature)
                            feature = (InstantFeature)currentfeature;
                        else if (className != null && className == "Binding")
                            feature = currentfeature.ToObject<Binding>();
                        else
                            feature = currentfeature.ToObject<InstantFeature>();
                    }
                }
                if (feature == null)
                    return result;
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        /// <summary>
        /// Adds the feature.
        /// </summary>
        /// <param name="feature">The feature.</param>
        public void AddFeature(InstantFeature feature)
        {
            try
            {
                Features.Add(feature);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Gets the colored directory.
        /// </summary>
        /// <param name="csDradarixDirectory">The cs dradarix directory.</param>
        public string GetColoredDirectory(string csDradarixDirectory)
        {
            // An empty or missing base directory gives an empty string instead of a path.
            if (String.IsNullOrEmpty(csDradarixDirectory)) return String.Empty;
            if (!Directory.Exists(csDradarixDirectory)) return String.Empty;
            // For example, an Oid of 42 gives the folder "ITM_42" inside the given directory.
            return Path.Combine(csDradarixDirectory, DIRECTORY_PREFIX + Oid.ToString());
        }
        /// <summary>
        /// Creates the folder.
        /// </summary>
        /// <param name="dradarixDirectory">The dradarix directory.</param>
        public InstantResult CreateFolder(string dradarixDirectory)
        {
            try
            {
                string colorpath = GetColoredDirectory(dradarixDirectory);
                // An empty path from GetColoredDirectory makes CreateDirectory throw, which is
                // returned as FAILED.
                if (!Directory.Exists(colorpath))
                    Directory.CreateDirectory(colorpath);

                return new InstantResult(InstantStatus.SUCCESS, null);
            }
            catch (Exception ex)
            {
                return new InstantResult(InstantStatus.FAILED, ex);
            }
        }
        /// <summary>
        /// Creates from a json deserialized object.
        /// </summary>
        /// <param name="cDynamicItem">The c dynamic item.</param>
        public InstantResult Create(dynamic cDynamicItem)
        {
            InstantResult result = new InstantResult();
            try
            {
                Oid = cDynamicItem.Oid;
                RelatedId = cDynamicItem.RelatedId;
                TableName = cDynamicItem.TableName;
                Label = cDynamicItem.Label;
                Description = cDynamicItem.Description;
                Options = cDynamicItem.Options;
                // A missing ForeignId is stored as an empty string, never null.
                ForeignId = cDynamicItem.ForeignId ?? String.Empty;
                // The source field Sort holds the order index.
                OrderIndex = cDynamicItem.Sort;
                if (cDynamicItem.Zones != null)
                    Zones = cDynamicItem.Zones.ToObject<List<InstantZone>>();
                // Commands are rebuilt from the Options JSON just assigned.
                GetCommands();
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Status = InstantStatus.FAILED;
                result.Error = ex;
                return result;
            }
        }
        /// <summary>
        /// Parses the options as dynamic.
        /// </summary>
        /// <returns>System.Object.</returns>
        public dynamic ParseOptions()
        {
            if (String.IsNullOrEmpty(Options))
                return new ExpandoObject();
            // An empty JSON object skips deserialization and gives an ExpandoObject, so callers
            // can read members of either result without a null check.
            if (Options == "{}")
                return new ExpandoObject();

            // Other text yields a Newtonsoft JSON token; reading a missing member through dynamic
            // on such an object gives null, which the callers below rely on.
            return JsonConvert.DeserializeObject(Options);
        }
        #region Custom Tree building
        /// <summary>
        /// Creates from workflow node.
        /// </summary>
        internal static InstantResult CreateFromWorkflowNode(InstantNode node, out InstantItem item)
        {
            InstantResult result = new InstantResult();
            item = null;
            try
            {
                item = new InstantItem();
                item.Label = node.Name;
                // The item shares the node's command list, and its Options stay unset, so
                // GetCommands has nothing to load and returns false without touching that list.
                item.Commands = node.Commands;
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        /// <summary>
        /// Gets the item commands from object.
        /// </summary>
        /// <returns><c>true</c> if the options hold commands.</returns>
        public bool GetCommands()
        {
            if (Commands == null)
                Commands = new List<InstantCommand>();
            if (String.IsNullOrEmpty(Options))
                return false;
            try
            {
                dynamic cItemOptions = ParseOptions();

                // Options without a Commands key leave the current list untouched and return
                // false.
                if (cItemOptions.Commands != null)
                {
                    if (Commands == null)
                        Commands = new List<InstantCommand>();
                    // The list is cleared before refilling, so repeated calls never duplicate
                    // entries.
                    Commands.Clear();

                    foreach (var command in cItemOptions.Commands)
                    {
                        // Each entry of Commands is a wrapper object whose Command member holds
                        // the command itself; AddCommand writes the same shape.
                        Commands.Add(command.Command.ToObject<InstantCommand>());
                    }
                    return true;
                }
                return false;
            }
            catch
            {
                // Any parse or conversion error is swallowed and reported only as false.
                return false;
            }
        }
        #endregion
        #region Custom Tree building
        /// <summary>
        /// Gets the parent keywords from object.
        /// </summary>
        public void GetKeywords()
        {
            if (String.IsNullOrEmpty(Options))
                return;
            try
            {
                var cItemOptions = ParseOptions();

                if (cItemOptions.Keywords != null)
                {
                    if (Keywords == null)
                        Keywords = new List<string>();
                    // Keywords are replaced, not merged, each time Options holds a Keywords key.
                    Keywords.Clear();

                    foreach (var cKeyWord in cItemOptions.Keywords)
                    {
                        // Each keyword is stored as the text form of its JSON value.
                        Keywords.Add(cKeyWord.ToString());
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region AddCommand

        /// <summary>
        /// Adds the command of the current object. Will override an existing one with the same name.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="params">The params.</param>
        public InstantResult AddCommand(string command, params object[] @params)
        {
            InstantResult result = new InstantResult();
            result.Status = InstantStatus.SUCCESS;
            try
            {
                // The list is synced from Options first, so the replacement and the rewrite below
                // start from the stored commands.
                GetCommands();
                var lCommand = getCommand(command);
                if (lCommand != null)
                    Commands.Remove(lCommand);
                // A replaced command moves to the end of the list instead of keeping its old
                // position.
                Commands.Add(new InstantCommand(command, new List<object>(@params)));

                dynamic cItemOptions;
                if (String.IsNullOrEmpty(Options))
                {
                    cItemOptions = new ExpandoObject();
                }
                else
                {
                    cItemOptions = JsonConvert.DeserializeObject(Options);
                    // Converting to an ExpandoObject keeps the other option keys, so only Commands
                    // is rewritten when serializing.
                    cItemOptions = cItemOptions.ToObject<ExpandoObject>();
                }

                // The Commands key is rebuilt in full from the list, in the wrapper shape
                // GetCommands reads back.
                cItemOptions.Commands = new List<ExpandoObject>();
                foreach (var c in Commands)
                {
                    dynamic pcommand = new ExpandoObject();
                    pcommand.Command = c;
                    cItemOptions.Commands.Add(pcommand);
                }
                Options = JsonConvert.SerializeObject(cItemOptions);
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <param name="command">The command.</param>
        InstantCommand getCommand(string command)
        {
            // An empty list triggers one reload from Options before searching.
            if (Commands.Count < 1 && !GetCommands())
                return null;

            return Commands.Find(prop => (prop.Command == command));
        }
        #endregion
    }
}
