/*
 * Holds one item fetched from a provider: its metadata, a tree of sections, commands and features
 * kept inside the Options JSON string, and the places where it lives on disk. Create fills it from
 * a dynamic server record and can turn flat sections into a parent/child tree through
 * SortSections. GetVisibleSections then derives the list of root sections that are public or
 * unlocked, and FindItem, FindSection and GetItemsWithBinding search that list. Commands and
 * Features have no storage of their own: they are parsed out of Options on demand, and AddCommand
 * writes Commands back into Options. SaveLocally writes the descriptor and then the whole object
 * under <base>/<provider id>/<owner id>/<oid>, Open reads it back into a new instance, and
 * DeleteLocally removes that folder, so every path needs Provider to be set.
 */
using System;
using System.Collections.Generic;
using InstantCore.Features;
using System.IO;
using InstantCore.Managers;
using System.Dynamic;
using System.Security.Cryptography;
using System.Linq;
using InstantCore.Analytics;
using Newtonsoft.Json;
using InstantCore.Support;
using InstantCore.Workflow;

using System.ComponentModel;
using System.Text;

namespace InstantCore
{
    public class DradarixObj : InstantObject
    {	
		/// <summary>
		/// Name of the JSON file that SaveLocally writes and Open reads inside the item's folder;
		/// items saved under another name cannot be opened.
		/// </summary>
		public const string FILE_NAME = "DradarixObj.ieat";
		public const string ZIP_NAME = "DradarixObj_compressed.zip";


		/// <summary>
		/// Base file name for the locally stored splash image; GetLocalSplashScreen appends the
		/// extension that matches the media type.
		/// </summary>
		public const string SPLASHSCREEN = "SPLSCRN";
		public const string TABLE_NAME = "BC_tblMenu"; // LEGACY

		#region **********************************DOWNLOADER*************************************************
		[JsonIgnore]
		public static object Icon;
		
		/// <summary>
		/// When true, the ShouldSerialize methods below leave PluginType, NumberOfAccesses, Size
		/// and Sections out of JSON output, which gives a lighter payload; the flag itself is never
		/// serialized.
		/// </summary>
		[JsonIgnore]
        public bool SmartSerialize = false;

		/// <summary>
		/// Re-entry guard for SaveLocally: a second call made before the first clears it returns
		/// SUCCESS without writing anything.
		/// </summary>
		[JsonIgnore]
		private bool isSaving = false;

		/// <summary>
		/// Filled by Create only when the server record carries a DownloadCount; it is excluded
		/// from JSON, so a reopened item starts at zero.
		/// </summary>
		[JsonIgnore]
		public int DownloadCount = 0;
		#endregion

		public int AdminSlots { get; set; } = 1;
		/// <summary>
		/// Cache of the commands kept inside Options. GetCommands refills it from Options and
		/// AddCommand writes it back, so a command added to this list alone is not persisted.
		/// </summary>
		public List<InstantCommand> Commands { get; set; } = new List<InstantCommand>();

		/// <summary>
		/// All sections. After SortSections only root sections stay here, and children hang under
		/// their parent's SubSections.
		/// </summary>
		public List<InstantSection> Sections { get; set; } = new List<InstantSection>();
		/// <summary>
		/// Derived list of root sections that are public or unlocked; it goes stale when Sections
		/// changes, until GetVisibleSections runs again.
		/// </summary>
		public List<InstantSection> VisibleSections { get; set; } = new List<InstantSection>();
        /// <summary>
        /// Rebuilt from Options by GetFeatures, which recognises only the Tracking feature.
        /// </summary>
        public List<InstantFeature> Features = new List<InstantFeature>();
        public List<InstantUser> Participants = new List<InstantUser>();
		public List<InstantZone> ZoneStack = new List<InstantZone>();

		#region **********************************RUNTIME DATA************************************************
		/// <summary>
		/// Role of the current user at runtime; it is excluded from JSON, so it is back to Guest
		/// after Open.
		/// </summary>
		[JsonIgnore]
		public eRole UserRole = eRole.Guest;
		#endregion

		/// <summary>
		/// Set only by AddSummary, and when true AddSection rebuilds the summary. It is excluded
		/// from JSON, so it is false after Open until AddSummary is called again.
		/// </summary>
		[JsonIgnore]
		private bool summaryAutoupdates = false;

		#region **********************************CONSTRUCTORS************************************************
		public DradarixObj()
		{

		}

		public DradarixObj(string name)
        {
            this.Name = name;
        }

		public DradarixObj(string name, InstantProvider provider)
		{
			this.Name = name;
			this.Provider = provider;
		} 

        /// <summary>
        /// Takes only the fields a descriptor carries (name, ids, provider, splash screen and
        /// expiration); sections, options and commands stay empty.
        /// </summary>
        public DradarixObj(InstantDescriptor descriptor)
        {
            this.Name = descriptor.Name;
            this.Oid = descriptor.Oid;
            this.OwnerId = descriptor.OwnerId;
            this.Provider = descriptor.Provider;
            this.SplashScreen = descriptor.SplashScreen;
            this.Provider = descriptor.Provider;
            this.SplashScreen = descriptor.SplashScreen;
            this.Expiration = descriptor.Expiration;

        }

        /// <summary>
        /// Copies the metadata fields one by one and rebuilds Sections with new InstantSection
        /// instances built from the source's sections. Features and ZoneStack become new lists that
        /// hold the same element objects. Fields not assigned here, such as Description, Commands,
        /// Participants and DownloadCount, keep their initializer defaults.
        /// </summary>
        public DradarixObj(DradarixObj cDradarix)
        {
            Oid = cDradarix.Oid;
            Provider = cDradarix.Provider;
            OwnerId = cDradarix.OwnerId;
            Name = cDradarix.Name;
            SplashScreen = cDradarix.SplashScreen;
            Version = cDradarix.Version;
			PaymentMode = cDradarix.PaymentMode;
			Price = cDradarix.Price;
			StatsId = cDradarix.StatsId;
            Options = cDradarix.Options;
            PluginType = cDradarix.PluginType;
            Expiration = cDradarix.Expiration;
            TypeShared = cDradarix.TypeShared;
            Typology = cDradarix.Typology;
			TranslationEnabled = cDradarix.TranslationEnabled;

            LastAccessTime = cDradarix.LastAccessTime;
            NumberOfAccesses = cDradarix.NumberOfAccesses;
            Size = cDradarix.Size;
            Sections = new List<InstantSection>();
            VisibleSections = new List<InstantSection>();
			foreach (var section in cDradarix.Sections)
            {
                Sections.Add(new InstantSection(section));
            }
            // VisibleSections is derived from the newly built sections rather than copied, so it
            // points at this instance's own section objects.
            GetVisibleSections();
            Features = new List<InstantFeature>(cDradarix.Features);
			ZoneStack = new List<InstantZone>(cDradarix.ZoneStack);
			NotificationsDisabled = cDradarix.NotificationsDisabled;
			AdminAccess = cDradarix.AdminAccess;
			IsUnlocked = cDradarix.IsUnlocked;
		}
		#endregion

		#region **********************************PROPERTIES************************************************
		public InstantProvider Provider { get; set; }
        public int OwnerId { get; set; }
        public string Name { get; set; }
        public Typology Typology { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Stored under the JSON key "splash", so saved files and any payload bound through
        /// Json.NET use that name instead of the property name.
        /// </summary>
        [JsonProperty("splash")]
        public InstantMedia SplashScreen { get; set; }
        public DateTime Expiration { get; set; }
        public int Version { get; set; }
        public int StatsId { get; set; }
        public int AdminCount { get; set; }
        public string Options { get; set; }

        public int PluginType { get; set; }
        public SharedType TypeShared { get; set; }

        public DateTime LastAccessTime { get; set; }
        public int NumberOfAccesses { get; set; }
        public float Size { get; set; }
		public bool NotificationsDisabled { get; set; }
		public bool AdminAccess { get; set; }
		public bool IsUnlocked { get; set; }
		#endregion

		public ePaymentMode PaymentMode { get; set; }
		public double Price { get; set; }

		public bool TranslationEnabled { get; set; }

        /// <summary>
        /// Fills this instance from a dynamic server record and returns FAILED with the exception
        /// if any step throws. Optional members are guarded by null checks and keep the current
        /// value when absent. Sections are rebuilt from the record and, when sort is true, arranged
        /// into a tree.
        /// </summary>
        public InstantResult Create(InstantProvider provider, dynamic cDynamicDradarix, bool sort = false)
		{
            InstantResult result = new InstantResult();
			try
			{
                this.Provider = provider;
                this.Name = cDynamicDradarix.MenuName;
				if(cDynamicDradarix.Description != null)
				{
					this.Description = cDynamicDradarix.Description.ToString();
				}

                // An empty splash string means no splash screen. SplashScreenType is parsed as an
                // integer and cast to MediaType, so a non-numeric type makes the whole Create
                // fail.
                if (!string.IsNullOrEmpty(cDynamicDradarix.SplashScreen.ToString()))
                {
                    this.SplashScreen = new InstantMedia(cDynamicDradarix.SplashScreen.ToString(), (MediaType)Int32.Parse(cDynamicDradarix.SplashScreenType.ToString()) );
                }

				this.Oid = cDynamicDradarix.MenuOid;

                if(cDynamicDradarix.DownloadCount != null)
				{
					this.DownloadCount = cDynamicDradarix.DownloadCount;
				}

				this.Version = cDynamicDradarix.MenuVersion;
				if(cDynamicDradarix.StatsId != null)
				{
					this.StatsId = cDynamicDradarix.StatsId;
				}

                if (cDynamicDradarix.IsUnlocked != null)
                {
                    this.IsUnlocked = cDynamicDradarix.IsUnlocked;
                }

                this.TypeShared = (SharedType)cDynamicDradarix.TypeShared;

                this.Options = cDynamicDradarix.Options;

                this.OwnerId = cDynamicDradarix.OwnerId;

				this.Price = cDynamicDradarix.MenuPrice;

                if (cDynamicDradarix.Typology != null)
                { 
					this.Typology = (Typology)cDynamicDradarix.Typology;
                }


                if (cDynamicDradarix.PaymentMode != null)
				{
					this.PaymentMode = (ePaymentMode)cDynamicDradarix.PaymentMode;
				}


                if (cDynamicDradarix.Expiration != null)
				{
					this.Expiration = cDynamicDradarix.Expiration;
				}

				// Converting to local time keeps the later comparison with DateTime.Now in IsValid
				// on the same clock.
				this.Expiration = this.Expiration.ToLocalTime();

                if (cDynamicDradarix.TranslationEnabled != null)
                {
                    this.TranslationEnabled = cDynamicDradarix.TranslationEnabled;
                }

				// Sections are replaced rather than merged, so calling Create again drops the
				// sections loaded earlier. VisibleSections is not touched here and must be rebuilt
				// with GetVisibleSections.
				this.Sections.Clear();
                if (cDynamicDradarix.Sections != null)
                {
                    foreach (var p in cDynamicDradarix.Sections)
                    {
                        InstantSection section = new InstantSection();
                        result = section.Create(p);
                        // A section whose Create does not report SUCCESS is skipped and the loop
                        // goes on. The returned result is the object from the last section call,
                        // with its status then set to SUCCESS.
                        if (result.Status == InstantStatus.SUCCESS)
                        {
                            this.Sections.Add(section);
                        }
                    }

                    if (sort)
                    {
                        SortSections();
                    }
                }

                result.Status = InstantStatus.SUCCESS;
				return result;
			}
			catch (Exception e)
			{
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
			}
		}
		
		public InstantResult Update(dynamic cDynamicDradarix)
		{
			InstantResult result = new InstantResult();
			try
			{
				result.Status = InstantStatus.SUCCESS;
				return result;
			}
			catch (Exception e)
			{
				result.Error = e;
				result.Status = InstantStatus.FAILED;
				return result;
			}
		}

		/// <summary>
		/// Orders sections by OrderIndex, then moves each section whose ParentSectionOid is above
		/// zero under the section whose Oid matches it, and drops it from the root list. Example:
		/// A(Oid 1, index 2), B(Oid 2, index 1) and C(Oid 3, parent 1, index 1) end as roots B, A,
		/// with A.SubSections = [C]. The loop also visits child sections before they are removed,
		/// so a child can collect its own children, which gives deeper nesting.
		/// </summary>
		public void SortSections()
		{
			Sections = Sections.OrderBy(e => e.OrderIndex).ToList();

			var subSections = new List<InstantSection>(Sections.FindAll(prop => prop.ParentSectionOid > 0));
			// With no children the ordered list is already final.
			if(subSections.Count < 1)
			{
				return;
			}
			foreach (InstantSection section in Sections)
			{
				_getSubSections(subSections, section);
			}

			// This has to run after the attach loop, because that loop needs the children still in
			// Sections so they can receive their own children. subSections is a separate list, so
			// removing the children here does not empty the attached SubSections.
			Sections.RemoveAll(prop => prop.ParentSectionOid > 0);
		}

		/// <summary>
		/// Appends rather than replaces, so a section that already had SubSections keeps them, and
		/// the merged list is reordered by OrderIndex.
		/// </summary>
		private void _getSubSections(List<InstantSection> subSections, InstantSection section)
		{
			section.SubSections.AddRange(subSections.FindAll(prop => prop.ParentSectionOid == section.Oid));
			section.SubSections = section.SubSections.OrderBy(prop => prop.OrderIndex).ToList();
		}

		/// <summary>
		/// Looks a command up by exact name. When the cache is empty it first reloads it from
		/// Options, and it returns false when no commands can be loaded or none matches.
		/// </summary>
		public bool GetCommand(String command, out InstantCommand cLinkCommand)
		{
			cLinkCommand = null;
			if (Commands == null)
			{
				GetCommands();
			}

			if (Commands.Count < 1)
			{
				GetCommands();
			}

			if (Commands.Count < 1)
			{
				return false;
			}

			cLinkCommand = Commands.Find(prop => prop.Command == command);
			if (cLinkCommand != null)
			{
				return true;
			}

			return false;
		}

        /// <summary>
        /// Builds a share address from DradarixManager.EncryptShareString and the item name. Both
        /// values go through Uri.EscapeDataString, so characters such as spaces, '&amp;' and '='
        /// cannot break the query string.
        /// </summary>
        public string GetLegacyShareUrl()
        {
            string cCryptData = DradarixManager.EncryptShareString(this);

            string encodedData = Uri.EscapeDataString(cCryptData);
            string encodedName = Uri.EscapeDataString(this.Name);

            return "https://app.example/api/share.php?name=" + encodedName + "&data=" + encodedData;
        }

		public InstantResult AddCommand(String command, params String[] @params)
		{
			InstantResult result = new InstantResult();
			result.Status = InstantStatus.SUCCESS;
			try
			{
				// Reloads from Options first, so the duplicate checks below see the persisted
				// commands rather than a possibly older cache.
				GetCommands();
				InstantCommand cLinkCommand;

				switch (command)
				{
					case "SHOW_ZONES":
						cLinkCommand = getCommand("SHOW_ZONES");
						if (cLinkCommand != null)
						{
							return result;
						}
						Commands.Add(new InstantCommand("SHOW_ZONES", null));
						break;

					case "DMX_RUN":
						cLinkCommand = getCommand("DMX_RUN");
						if (cLinkCommand != null)
						{
							Commands.Remove(cLinkCommand);
						}
						Commands.Add(new InstantCommand("DMX_RUN", new List<object>(@params)));
						break;
					case "SHOW_ANALYTICS":
						Commands.Add(new InstantCommand("SHOW_ANALYTICS", new List<object>() { JsonConvert.DeserializeObject<InstantAnalytic>(@params[0])}));
						break;
				}
			
				// Existing Options keys are kept: the JSON is converted to an ExpandoObject, only
				// Commands is replaced, and everything else is written back unchanged.
				dynamic cOptions;
				if (String.IsNullOrEmpty(Options))
				{
					cOptions = new ExpandoObject();
				}
				else
				{
					cOptions = JsonConvert.DeserializeObject(Options);
					cOptions = cOptions.ToObject<ExpandoObject>();
				}

				// Each command is wrapped as { "Command": ... } because GetCommands reads the
				// Command member of each entry; the written shape and the read shape must stay in
				// step.
				cOptions.Commands = new List<ExpandoObject>();
				foreach (var cCommand in Commands)
				{
					dynamic cDynamicCommand = new ExpandoObject();
					cDynamicCommand.Command = cCommand;
					cOptions.Commands.Add(cDynamicCommand);
				}


				Options = JsonConvert.SerializeObject(cOptions);
	
				
				result.Status = InstantStatus.SUCCESS;
				return result;
			}
			catch (Exception e)
			{
				result.Error = e;
				result.Status = InstantStatus.FAILED;
				return result;
			}
		}

		/// <summary>
		/// Unlike GetCommand, this reloads only when the cache is empty, and it returns null when
		/// Options yields no commands.
		/// </summary>
		private InstantCommand getCommand(String command)
		{
			if (Commands.Count < 1)
			{
				if (GetCommands() == false)
				{
					return null;
				}
			}

			return Commands.Find(prop => prop.Command == command);
		}

		/// <summary>
		/// Returns an empty ExpandoObject for a missing Options string or for "{}", and otherwise
		/// the untyped Json.NET result of parsing Options.
		/// </summary>
		public dynamic ParseOptions()
		{
			if(String.IsNullOrEmpty(this.Options))
			{
				return new ExpandoObject();
			}

			if (this.Options == "{}")
			{
				return new ExpandoObject();
			}

			return JsonConvert.DeserializeObject(this.Options);
		}

		/// <summary>
		/// Replaces the Commands cache with the entries under Options.Commands, converting each
		/// entry's Command value to InstantCommand. It returns false and leaves the cache as it was
		/// when Options is empty, has no Commands member or cannot be parsed. For "{}" the empty
		/// ExpandoObject has no Commands member, so the dynamic lookup throws and the catch returns
		/// false.
		/// </summary>
		public bool GetCommands()
		{
			if (String.IsNullOrEmpty(this.Options))
			{
				return false;
			}

			try
			{
				var cOptions = ParseOptions();
				if (cOptions.Commands != null)
				{
					if (this.Commands == null)
					{
						this.Commands = new List<InstantCommand>();
					}

					// Cleared before refilling, so repeated calls do not duplicate entries.
					this.Commands.Clear();
					foreach (var cCommand in cOptions.Commands)
					{
						this.Commands.Add(cCommand.Command.ToObject<InstantCommand>());
					}

					return true;
				}

				return false;
			}
			catch
			{
				return false;
			}
		}

        /// <summary>
        /// Derives a short code from the Oid alone. It takes the MD5 hash of the Oid's decimal
        /// ASCII text, writes it as uppercase hex, and returns the first five characters in lower
        /// case. The same Oid therefore always gives the same code.
        /// </summary>
        public string GetAdminCode()
        {
            string adminCode = "";
            using (var md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.ASCII.GetBytes(Oid.ToString());
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sBuilder.Append(hashBytes[i].ToString("X2"));
                }

                adminCode = sBuilder.ToString().Substring(0,5).ToLower();
            }
            return adminCode;
            
        }

        #region **********************************BASE METHODS************************************************
        /// <summary>
        /// An item is valid when it has an owner id of 1 or more and a provider that passes its own
        /// IsValid check. In addition, if Expiration is after a fixed cutoff date, that expiration
        /// must not have passed yet. An expiration on or before the cutoff, including the default
        /// DateTime, means the item does not expire.
        /// </summary>
        public bool IsValid()
        {
			if (OwnerId < 1)
			{
				return false;
			}

			if (Provider == null)
			{
				return false;
			}

			if (!Provider.IsValid())
			{
				return false;
			}

			if (Expiration > new DateTime(2016, 11, 29))
            {
                if (Expiration < DateTime.Now)
                {
                    return false;
                }
			}

            return true;
        }

        /// <summary>
        /// Uses the same cutoff as IsValid: only an expiration after it counts as a real expiry.
        /// </summary>
        public bool Expires()
        {
            if (Expiration > new DateTime(2016, 11, 29))
            {
               return true;
            }

            return false;
		}

        public bool RequiresPermission()
	    {
            if (PaymentMode == ePaymentMode.Payment)
            {
                return true;
            }

            return false;
		}

		public string GetColoredExpiration()
		{
			return Expiration.ToShortDateString();
		}

		/// <summary>
		/// Topic strings join a prefix, Provider.Identifier and Oid; for example, identifier "p1"
		/// and Oid 42 give "DRADARIX_p1_42". Without a provider the result is an empty string.
		/// </summary>
		public string GetNotificationsTopic()
		{
			if(this.Provider == null)
			{
				return "";
			}

			return "DRADARIX_" + Provider.Identifier + "_" + Oid.ToString();
		}

		/// <summary>
		/// With identifier "p1" and Oid 42 this gives "DRADARIX_ADMINp1_42", with no separator
		/// after the prefix, so subscribers must use exactly this form.
		/// </summary>
		public string GetAdminNotificationsTopic()
		{
			if (this.Provider == null)
			{
				return "";
			}

			return "DRADARIX_ADMIN" + Provider.Identifier + "_" + Oid.ToString();
		}

		/// <summary>
		/// Same shape as the notification topic with a CHAT prefix, for example
		/// "DRADARIX_CHAT_p1_42".
		/// </summary>
		public string GetChatRoomTopic()
		{
			if (this.Provider == null)
			{
				return "";
			}

			return "DRADARIX_CHAT_" + Provider.Identifier + "_" + Oid.ToString();
		}

		#region ************************************PERSISTENCE***********************************************

		// SAVE DATA

		public InstantResult SaveLocally(String csBaseDirectory)
        {
            // Writes the descriptor and then the full object as indented JSON to
            // GetColoredFileName, creating the folder first. FileMode.Create truncates any earlier
            // file. Fields excluded from JSON, and those switched off by SmartSerialize, are left
            // out.
            var result = new InstantResult();
			// A re-entrant call returns SUCCESS without writing, so callers cannot tell a skipped
			// save from a completed one.
			if (isSaving)
			{
				result.Status = InstantStatus.SUCCESS;
				return result;
			}
			isSaving = true;
            try
            {
                var cColoredDirectory = GetColoredDirectory(csBaseDirectory);
                if (String.IsNullOrEmpty(cColoredDirectory))
                {
                    result.Status = InstantStatus.FAILED;
                    return result;
                }

                if (!Directory.Exists(cColoredDirectory))
				{
					Directory.CreateDirectory(cColoredDirectory);
				}

                // The descriptor's result is not checked, so a failed descriptor save does not
                // stop the main file from being written.
                SaveDescriptor(csBaseDirectory);

                using (FileStream cFileStream = File.Open(GetColoredFileName(csBaseDirectory), FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(cFileStream))
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        writer.Formatting = Formatting.Indented;

                        JsonSerializer serializer = new JsonSerializer();
                        // serialize object directly into file stream
                        serializer.Serialize(writer, this);
                    }
                }

				// isSaving is cleared on both the success path and the failure path, so a later
				// save is not blocked.
				isSaving = false;
                result.Status = InstantStatus.SUCCESS;

				GC.Collect();
                return result;
            }
            catch (Exception e)
			{
				isSaving = false;
				result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
		}

        /// <summary>
        /// Wraps this item in a new InstantDescriptor, lets the descriptor save itself under the
        /// base directory, and returns that result.
        /// </summary>
        public InstantResult SaveDescriptor(String csBaseDirectory)
        {
            var result = new InstantResult();
            try
            {

                var cDescriptor = new InstantDescriptor(this);
                result = cDescriptor.Save(csBaseDirectory);

                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        // OPEN DATA

		public InstantResult Open(String csBaseDirectory, out DradarixObj dradarix)
		{
            // Reads the saved JSON into a new instance returned through dradarix. This instance
            // only supplies Provider, OwnerId and Oid to locate the file and is not changed. A
            // missing folder or file raises an error through InstantError.Throw, which the catch
            // turns into FAILED with dradarix left null.
            var result = new InstantResult();
			dradarix = null;
			try
			{
				var cColoredDirectory = GetColoredDirectory(csBaseDirectory);

				if (String.IsNullOrEmpty(cColoredDirectory))
                {
                    InstantError.Throw("MISSING_DRADARIX_DIRECTORY");
                }

                if(!Directory.Exists(cColoredDirectory))
                {
                    InstantError.Throw("MISSING_DRADARIX_DIRECTORY");
                }

                var cFilePath = GetColoredFileName(csBaseDirectory);

                if (!File.Exists(cFilePath))
                {
                    InstantError.Throw("MISSING_DRADARIX_FILE");
                }


                using (Stream fileStream = new FileStream(cFilePath, FileMode.Open))
                using (StreamReader sr = new StreamReader(fileStream))
                using (JsonReader reader = new JsonTextReader(sr))
                {
                    var serializer = new JsonSerializer();
                    // read the json from a stream and activate an object directly from the stream
                    dradarix = serializer.Deserialize<DradarixObj>(reader);
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
			}
			catch (Exception e)
			{
				result.Error = e;
				result.Status = InstantStatus.FAILED;
				return result;
			}
        }

        // DELETE DATA
        public bool Exists()
        {
            // No disk check is made: only an Oid above zero counts.
            return (Oid > 0);
        }

        /// <summary>
        /// Removes media for root sections and their direct SubSections only; sections nested
        /// deeper are not visited.
        /// </summary>
        public void DeleteMedias(String baseDirectory)
        {
            var cColoredDirectory = GetColoredDirectory(baseDirectory);
            foreach (var cSection in Sections)
            {
                InstantSection.DeleteMedias(cColoredDirectory, cSection);
                foreach (InstantSection cSubSection in cSection.SubSections)
                {
                    InstantSection.DeleteMedias(cColoredDirectory, cSubSection);
                }
            }
        }

        /// <summary>
        /// Deletes the item's whole folder recursively, including the main JSON file and any media;
        /// a folder that is already absent counts as SUCCESS.
        /// </summary>
        public InstantResult DeleteLocally(String csBaseDirectory)
        {
			var result = new InstantResult();
			try
			{
				var cPath = GetColoredDirectory(csBaseDirectory);
				if (!Directory.Exists(cPath))
				{
					result.Status = InstantStatus.SUCCESS;
                    return result;
				}

				Directory.Delete(cPath, true);
                result.Status = InstantStatus.SUCCESS;
                return result;
			}
			catch (Exception e)
			{
				result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
		}
        #endregion

        /// <summary>
        /// Example: base "/data", provider identifier "p1", owner 7 and Oid 42 give
        /// "/data/p1/7/42". Provider must be set, because its Identifier is read without a check.
        /// </summary>
        public String GetColoredDirectory(String baseDirectory)
        {
			return Path.Combine(baseDirectory, Provider.Identifier, OwnerId.ToString(), Oid.ToString());
        }

		/// <summary>
		/// Builds the same path as GetColoredDirectory.
		/// </summary>
		public String GetLegacyColoredDirectory(String baseDirectory)
		{
			return Path.Combine(baseDirectory, Provider.Identifier, OwnerId.ToString(), Oid.ToString());
		}

        /// <summary>
        /// Continuing the example: "/data/p1/7/42/DradarixObj.ieat".
        /// </summary>
        public String GetColoredFileName(String baseDirectory)
        {
			return Path.Combine(GetColoredDirectory(baseDirectory), FILE_NAME);
        }

		public String GetLegacyColoredFileName(String baseDirectory)
		{
			return Path.Combine(GetLegacyColoredDirectory(baseDirectory), FILE_NAME);
		}

		/// <summary>
		/// Checks IsValid, lets the provider create its own folder, and then creates the item
		/// folder inside it. An invalid item or any IO error returns FAILED with the exception.
		/// </summary>
		public InstantResult CreateFolder(String baseDirectory)
        {
            try
            {
                if (!IsValid())
                {
                    InstantError.Throw("INVALID_DRADARIX");
                }

                var cProvider = Provider;
                cProvider.CreateFolder(baseDirectory);

                var cColoredDirectory = GetColoredDirectory(baseDirectory);

                if (!Directory.Exists(cColoredDirectory))
                {
                    Directory.CreateDirectory(cColoredDirectory);
                }

                return new InstantResult(InstantStatus.SUCCESS, null);
            }
            catch (Exception e)
            {
                return new InstantResult(InstantStatus.FAILED, e);
            }
        }

        /// <summary>
        /// Builds the expected local path of the splash image, SPLSCRN plus the extension for
        /// SplashScreen.Type inside the item folder, without checking that the file exists.
        /// </summary>
        public String GetLocalSplashScreen(String csBaseDirectory)
        {
            if (SplashScreen == null)
            {
                return string.Empty;
            }

            return Path.Combine(GetColoredDirectory(csBaseDirectory), SPLASHSCREEN + InstantMedia.MediaTypeExtension(SplashScreen.Type));
        }

        /// <summary>
        /// Prefers the downloaded copy and falls back to the remote HyperLink when the local file
        /// is missing. The result is empty only when there is no splash screen.
        /// </summary>
        public String GetSplashScreenPath(String baseDirectory)
        {
            if (SplashScreen == null)
            {
                return string.Empty;
            }

            var localSplashScreenPath = GetLocalSplashScreen(baseDirectory);
            if (string.IsNullOrEmpty(localSplashScreenPath) || !File.Exists(localSplashScreenPath))
            {
                return SplashScreen.HyperLink;
            }

            return localSplashScreenPath;
        }
        #endregion

        #region ************************************SECTION************************************************
        /// <summary>
        /// Appends a section and defaults its OrderIndex to the count before insertion plus one, so
        /// with three sections the new one gets 4. If a summary section exists and AddSummary
        /// turned auto-update on, the summary is rebuilt to include the new section.
        /// </summary>
        public void AddSection(InstantSection section, int? orderIndex = null)
        {
            if(this.Sections == null)
			{
                Sections = new List<InstantSection>();
			}

            section.OrderIndex = orderIndex ?? Sections.Count + 1;
            Sections.Add(section);

            if(hasSummary())
            {
				if (summaryAutoupdates)
				{
					UpdateSummary();
				}
			}
		}

        private bool hasSummary()
        {
			var cSummary = this.Sections.Find(prop => prop.Tag == "INSTANT_SUMMARY");
			return cSummary != null;
		}

        /// <summary>
        /// Creates a summary section tagged INSTANT_SUMMARY at position 0, holding links to the
        /// other saved sections. An Oid of at least 1 is required; otherwise InstantError.Throw
        /// raises out of this method. The auto-update flag is stored even when a summary already
        /// exists, so a second call can switch auto-update on or off without rebuilding.
        /// </summary>
        public void AddSummary(String title = null, bool autoUpdates = true)
        {
            if(this.Oid < 1)
            {
                InstantError.Throw("UNSAVED_DRADARIX");
            }

            this.summaryAutoupdates = autoUpdates;

			var cSummary = this.Sections.Find(prop => prop.Tag == "INSTANT_SUMMARY");
			if (cSummary != null)
			{
				return;
			}

			if (title == null)
			{
				title = this.Name;
			}

			cSummary = new InstantSection(title, null, IconVisibility.Visible, VisibilityType.Public);
			cSummary.OrderIndex = 0;
            cSummary.Tag = "INSTANT_SUMMARY";
            // Built before insertion, so the new summary is not yet in Sections while its items
            // are gathered.
            this.buildSummary(cSummary);

            Sections.Insert(0, cSummary);
		}

		public void UpdateSummary()
		{
			var cSummary = this.Sections.Find(prop => prop.Tag == "INSTANT_SUMMARY");
			if (cSummary == null)
			{
				return;
			}

            this.buildSummary(cSummary);
		}

        /// <summary>
        /// Clears the summary's items and refills them with one link per section whose Oid is 1 or
        /// more. Every non-summary section, linked or not, has its OrderIndex raised by one on each
        /// run. For example, a section at 2 becomes 3 after AddSummary and 4 after the next
        /// UpdateSummary, which keeps them all after the summary's index 0.
        /// </summary>
        private void buildSummary(InstantSection summary)
        {
            summary.Items.Clear();
			foreach (var cSection in Sections)
			{
				if (cSection.Tag == "INSTANT_SUMMARY")
				{
					continue;
				}

				cSection.OrderIndex += 1;
				if (cSection.Oid < 1)
				{
					continue;
				}

				var cSectionLabel = new InstantLink(cSection.Name, cSection);
				summary.AddItem(cSectionLabel);
			}
		}

        public InstantSection GetSummary()
        {
            return this.Sections.Find(prop => prop.Tag == "INSTANT_SUMMARY");
        }

		public InstantDescriptor GetDescriptor()
		{
			var cDescriptor = new InstantDescriptor(this);
            return cDescriptor;
		}

		/// <summary>
		/// Rebuilds the list from scratch with root sections (ParentSectionOid 0) that are unlocked
		/// or public. Locked sections that are not public, and every child section, are left out.
		/// </summary>
		public void GetVisibleSections()
        {
            VisibleSections = new List<InstantSection>();
            VisibleSections.AddRange(Sections.FindAll(prop => (prop.IsUnlocked || prop.TypeVisibility == VisibilityType.Public) && prop.ParentSectionOid == 0));
		}

        #endregion

        #region ************************************FEATURE************************************************
        /// <summary>
        /// Rebuilds Features from the Features array in Options, building a Tracking object for
        /// entries named Tracking and skipping all others. It returns NO_ITEM_FIND with an empty
        /// list when Options is empty and SUCCESS otherwise. It returns FAILED if Options cannot be
        /// parsed or a Tracking entry cannot be built.
        /// </summary>
        public InstantResult GetFeatures()
        {
            InstantResult result = new InstantResult();
            result.Status = InstantStatus.NO_ITEM_FIND;

            // Reset before parsing, so a failure leaves an empty list rather than stale features.
            Features = new List<InstantFeature>();
            try
            {
                if (String.IsNullOrEmpty(this.Options))
                {
                    return result;
                }

                dynamic cOptions = JsonConvert.DeserializeObject(this.Options);
                if (cOptions.Features != null)
                {
                    foreach (var p in cOptions.Features)
                    {
                        switch ((string)p.Name)
                        {
                            case "Tracking":
                                Tracking tracking = new Tracking(p);
                                if (tracking == null)
                                {
                                    InstantError.Throw("Error casting Feature {" + p + "} to Geolocation feature");
                                }
                                Features.Add(tracking);
                                break;
                        }
                    }
                }
                else
                {
                    result.Status = InstantStatus.NO_ITEM_FIND;
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        #endregion

        #region ************************************UTILITY************************************************
        /// <summary>
        /// Returns the stored size in whole megabytes, counting the main JSON file plus the files
        /// lying directly in each immediate subfolder. Other files directly in the item folder,
        /// such as the splash image, are not counted. Example: 3,500,000 bytes give about 3.34,
        /// which is truncated to 3. Zero is returned when the folder or the main file is missing.
        /// </summary>
        public long GetSize(String baseDirectory)
        {
            long size = 0;
            var cColoredDirectory = GetColoredDirectory(baseDirectory);
            if (!Directory.Exists(cColoredDirectory))
            {
                return size;
            }

            var dradarixFilePath = GetColoredFileName(baseDirectory);
            if (!File.Exists(dradarixFilePath))
            {
                return size;
            }

            size += new FileInfo(dradarixFilePath).Length;
            var subdirs = Directory.GetDirectories(cColoredDirectory);
            if (subdirs.Length < 1)
            {
                return (long)(size / 1024f / 1024f);
            }

            foreach (var subdir in subdirs)
            {
                foreach (var mediaFile in Directory.GetFiles(subdir))
                {
                    size += new FileInfo(mediaFile).Length;
                }
            }

            return (long)(size / 1024f / 1024f);
        }

        /// <summary>
        /// Hand-built JSON carrying the provider URL, provider id, Oid and owner id, all as
        /// strings, for example {"Url":"...","PId":"p1","IId":"42","OId":"7"}.
        /// </summary>
        public String GetJsonData()
        {
            var cJsonData = new StringBuilder();

            cJsonData.Append( "{ ");
            cJsonData.Append("\"Url\":\"" + Provider.Url + "\",");
            cJsonData.Append("\"PId\":\"" + Provider.Identifier + "\",");
            cJsonData.Append("\"IId\":\"" + Oid.ToString() + "\",");
            cJsonData.Append("\"OId\":\"" + OwnerId.ToString() + "\" }");

            return cJsonData.ToString();
        }

		/// <summary>
		/// Builds a short share address carrying the Oid as i, and the provider URL as p after
		/// CryptSupp.SimpleCrypt and escaping.
		/// </summary>
		public String GetShareUrl()
		{
			var shareUrl = "https://app.example/s?";

			var cryptedProviderUrl = CryptSupp.SimpleCrypt( Provider.Url );

			var cIidValue = "i=" + Oid.ToString();
			var cPidValue = "p=" + Uri.EscapeDataString(cryptedProviderUrl);

			return shareUrl + cIidValue + "&" + cPidValue;
		}

		/// <summary>
		/// Example: identifier "p1" and Oid 42 give "ieat[p1_42]".
		/// </summary>
		public String GetIdentifier()
		{
			return "ieat[" + Provider.Identifier + "_" + Oid.ToString() + "]";
		}

        /// <summary>
        /// Two items are equal when both Oid and Provider.Identifier match. These overloads take
        /// DradarixObj and InstantDescriptor, not object, so they are chosen only when the argument
        /// has one of those static types.
        /// </summary>
        public bool Equals(DradarixObj dradarix)
        {
            if (dradarix == null)
            {
                return false;
            }

            if (dradarix.Oid == this.Oid && dradarix.Provider.Identifier == Provider.Identifier)
            {
                return true;
            }

            return false;
        }

		/// <summary>
		/// Same rule against a descriptor, so an item can be matched with a descriptor without
		/// loading it.
		/// </summary>
		public bool Equals(InstantDescriptor descriptor)
        {
			if (descriptor == null)
			{
				return false;
			}

			if (descriptor.Oid == this.Oid && descriptor.Provider.Identifier == Provider.Identifier)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region ************************************SERIALIZER************************************************
        /// <summary>
        /// Json.NET calls ShouldSerialize&lt;PropertyName&gt; before writing that property; each
        /// method here leaves its property out when SmartSerialize is true.
        /// </summary>
        public bool ShouldSerializePluginType()
        {
            return !SmartSerialize;
        }

        public bool ShouldSerializeNumberOfAccesses()
        {
            return (!SmartSerialize);
        }

        public bool ShouldSerializeSize()
        {
            return (!SmartSerialize);
        }

        public bool ShouldSerializeSections()
        {
            return (!SmartSerialize);
        }

        public bool ShouldSerializeTypologies()
        {
            return (!SmartSerialize);
        }
		#endregion

		/// <summary>
		/// Reparses the features from Options on every call and returns true when one with the
		/// given name exists. feature is set only for Tracking, so for any other name that is found
		/// it stays null. Parsing errors give false.
		/// </summary>
		public bool HasFeature(String featureName, out InstantFeature feature)
		{
            feature = null;
            try
            {
                this.GetFeatures();

                if (this.Features.Count == 0)
                {
                    return false;
                }

                foreach (var p in Features)
                {
                    if (p.Name == featureName)
                    {
                        if (p.Name == "Tracking")
                        {
                            feature = (Tracking)p;
                        }

                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
		}

        /// <summary>
        /// Refreshes VisibleSections and reports whether any visible section holds an item with the
        /// SEARCH command.
        /// </summary>
        public bool HasPSE()
        {
            GetVisibleSections();
            var cItems = new List<InstantItem>();
            foreach (var cSection in VisibleSections)
            {
                InstantSection.FindItemsWithCommand(cSection, "SEARCH", ref cItems);
            }

            return cItems.Any();
        }

		/// <summary>
		/// Collects the items that have a binding from the visible sections. VisibleSections is
		/// rebuilt only when it is empty, so it may still reflect an older Sections list.
		/// </summary>
		public InstantResult GetItemsWithBinding(out List<InstantItem> itemsWithFeature)
        {
            InstantResult result = new InstantResult();
            itemsWithFeature = new List<InstantItem>();
            try
            {
				if(VisibleSections.Count < 1)
				{
					this.GetVisibleSections();
				}

                foreach (var cSection in VisibleSections)
                {
                    InstantSection.FindItemsWithBinding(cSection, ref itemsWithFeature);
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// Returns the first item with the given id, searching the visible sections, or all root
        /// sections when inVisibleSections is false. VisibleSections is not refreshed here, and
        /// NO_ITEM_FIND means nothing matched.
        /// </summary>
        public InstantResult FindItem(int itemId, out InstantItem item, bool inVisibleSections = true)
        {
            InstantResult result = new InstantResult();
            item = null;
            try
            {

                foreach (var cSection in inVisibleSections ? VisibleSections : Sections)
                {
                    item = InstantSection.FindItem(cSection, itemId);
                    if (item != null)
                        break;
                }

                if (item != null)
                {
                    result.Status = InstantStatus.SUCCESS;
                }
                else
                {
                    result.Status = InstantStatus.NO_ITEM_FIND;
                }

                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        public InstantResult FindSection(int sectionId, out InstantSection section, bool inVisibleSections = true)
        {
            InstantResult result = new InstantResult();
            section = null;
            try
            {
                // One parent list is shared across all root sections and discarded at the end;
                // only the found section is returned.
                var cParents = new List<InstantSection>();
                foreach (var cSection in inVisibleSections ? VisibleSections : Sections)
                {
                    section = InstantSection.Find(cSection, sectionId, cSection, ref cParents);
                    if (section != null)
                        break;
                }

                if (section != null)
                {
                    result.Status = InstantStatus.SUCCESS;
                }
                else
                {
                    result.Status = InstantStatus.NO_ITEM_FIND;
                }

                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

		/// <summary>
		/// Same search, keyed by tag instead of id.
		/// </summary>
		public InstantResult FindSection(String sectionTag, out InstantSection section, bool inVisibleSections = true)
		{
			InstantResult result = new InstantResult();
			section = null;
			try
			{
                var cParents = new List<InstantSection>();
                foreach (var cSection in inVisibleSections ? VisibleSections : Sections)
				{
                    section = InstantSection.Find(cSection, sectionTag, cSection, ref cParents);
                    if (section != null)
						break;
				}

				if (section != null)
				{
					result.Status = InstantStatus.SUCCESS;
				}
				else
				{
					result.Status = InstantStatus.NO_ITEM_FIND;
				}

				return result;
			}
			catch (Exception e)
			{
				result.Error = e;
				result.Status = InstantStatus.FAILED;
				return result;
			}
		}

        /// <summary>
        /// Builds a new item named name with one section per workflow branch, in branch order. The
        /// first branch that fails stops the build and its result is returned, leaving dradarix
        /// with the sections made so far. Provider, Oid and OwnerId are not set.
        /// </summary>
        public static InstantResult BuildFromWorkflowPattern(InstantPattern pattern, string name, out DradarixObj dradarix)
        {
            InstantResult result = new InstantResult();
            dradarix = new DradarixObj();
            try
            {
                dradarix.Name = name;
                foreach (var branch in pattern.Branches)
                {
                    InstantSection section;
                    result = InstantSection.CreateFromWorkflowBranch(branch, out section);
                    if (result.Status != InstantStatus.SUCCESS)
                        return result;
                    dradarix.Sections.Add(section);
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// Build a simple dradarix from descriptors
        /// </summary>
        /// <param name="descriptor"></param>
        /// <param name="dradarix"></param>
        /// <returns></returns>
        public static InstantResult BuildFromDescriptor(InstantDescriptor descriptor, out DradarixObj dradarix)
        {
            // The new item holds only the Oid, owner, last access time, name, expiration and
            // provider. Sections and options stay empty, so Open is needed for the full content.
            dradarix = null;
            try
            {

                dradarix = new DradarixObj()
                {
                    Oid = descriptor.Oid,
                    OwnerId = descriptor.OwnerId,
                    LastAccessTime = descriptor.LastAccessTime,
                    Name = descriptor.Name,
                    Expiration = descriptor.Expiration,
                    Provider = descriptor.Provider
                };
				
                return new InstantResult(InstantStatus.SUCCESS, null);
            }
            catch (Exception e)
            {
                return new InstantResult(InstantStatus.FAILED, e);
            }
        }
    }
}
