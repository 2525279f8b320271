/*
 * Keeps one XML file per campaign, recording the cultures and culture ratings of kingdoms, clans
 * and settlements. The file lives in a CampaignSaves folder beside the assembly and is named from
 * the campaign's unique game id. The constructor fills the static folder and file paths and
 * creates the folder and an empty root file, so an instance must be built while a campaign is
 * running before any other method is used. ChangeCultureRecordXml rebuilds the whole file from
 * Behavior's current lists, gated by the Config flags, and gives each entry a rating child through
 * WriteCultureRatingRecord. Each getter reloads the file from disk and finds entries by their id
 * attribute.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ChangingCulture.CustomClass;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.ObjectSystem;

namespace ChangingCulture
{
    internal class XmlManager
    {
        /// <summary>
        /// Static, so the paths are shared by every instance, and the latest constructor call sets
        /// them.
        /// </summary>
        static string folderPath;
        static string filePath;

        public XmlManager()
        {
            folderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CampaignSaves");
            CreateFolderIfNeeded();
            SetFilePath();
            CreateCampaignFileIfNeeded();
        }

        /// <summary>
        /// Directory.CreateDirectory returns without error when the folder already exists.
        /// </summary>
        void CreateFolderIfNeeded()
        {
            if (!File.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        void SetFilePath()
        {
            // For a game id "abc" the file becomes CampaignSaves/abc_culture_record.xml.
            string fileName = Campaign.Current.UniqueGameId + "_culture_record.xml";
            filePath = Path.Combine(folderPath, fileName);
        }

        internal string GetFilePath() => filePath;

        /// <summary>
        /// An existing file is kept as is, so records from earlier sessions survive reloading.
        /// </summary>
        void CreateCampaignFileIfNeeded()
        {
            if (!File.Exists(filePath))
            {
                GenerateEmptyXml();
            }
        }

        /// <summary>
        /// Writes a document with only an empty root element, which every lookup here expects to
        /// find.
        /// </summary>
        void GenerateEmptyXml()
        {
            XDocument xml = new XDocument();
            xml.Add(new XElement("root"));
            xml.Save(filePath);
        }

        internal void ChangeCultureRecordXml()
        {
            // Recreates the file if it was deleted after construction, since XDocument.Load would
            // throw on a missing file.
            CreateCampaignFileIfNeeded();
            XDocument xDocument = XDocument.Load(filePath);
            // All children are removed first, so entries for entity types whose flag is now off
            // disappear from the file.
            xDocument.Element("root").Elements().Remove();

            XDocument WriteKingdomCulture(XDocument doc)
            {
                XElement root = doc.Element("root");


                // Each kingdom becomes a kingdom element with id, name and culture attributes,
                // followed by its rating child.
                List<Kingdom> kingdoms = Behavior.GetKingdomList();
                foreach (var kingdom in kingdoms)
                {
                    try
                    {
                        root.Add(new XElement("kingdom",
                            new XAttribute("id", kingdom.StringId),
                            new XAttribute("name", kingdom.Name.ToString()),
                            new XAttribute("culture", kingdom.Culture.StringId))
                            );

                        WriteCultureRatingRecord(doc, kingdom);
                    }
                    catch
                    {
                        // Any failure for one entity aborts the whole rewrite; Save at the end is
                        // never reached, so the file on disk keeps its previous contents.
                        string error = $"Writing Kingdom Error:\n Settlement: {kingdom?.StringId}";
                        error += $"\nName: {kingdom?.Name.ToString()}";
                        error += $"\nCulture: {kingdom?.Culture?.StringId}";
                        throw (new XmlWritingException(error));
                    }
                }
                return doc;
            }

            XDocument WriteClanCulture(XDocument doc)
            {
                XElement root = doc.Element("root");

                List<Clan> clans = Behavior.GetClanList();
                // The player clan is added at the front when Behavior's list lacks it, and the
                // Contains check avoids a duplicate entry.
                if (!clans.Contains(Clan.PlayerClan))
                {
                    clans.Insert(0, Clan.PlayerClan);
                }
                foreach (var clan in clans)
                {
                    try
                    {
                        // The clan leader's culture is stored next to the clan's own culture.
                        root.Add(new XElement("clan",
                            new XAttribute("id", clan.StringId),
                            new XAttribute("name", clan.Name.ToString()),
                            new XAttribute("culture", clan.Culture.StringId),
                            new XAttribute("leader_culture", clan.Leader.Culture.StringId))
                            );

                        WriteCultureRatingRecord(doc, clan);
                    }
                    catch
                    {
                        string error = $"Writing Clan Error:\n Clan: {clan?.StringId}";
                        error += $"\nName: {clan?.Name?.ToString()}";
                        error += $"\nCulture: {clan?.Culture?.StringId}";
                        error += $"\nLeader Culture: {clan?.Leader?.Culture?.StringId}";
                        throw (new XmlWritingException(error));
                    }
                }
                return doc;
            }

            XDocument WriteSettlementCulture(XDocument doc)
            {
                XElement root = doc.Element("root");

                List<Settlement> settlements = Behavior.GetSettlementList(false);
                foreach (var settlement in settlements)
                {
                    try
                    {
                        root.Add(new XElement("settlement",
                            new XAttribute("id", settlement.StringId),
                            new XAttribute("name", settlement.Name.ToString()),
                            new XAttribute("culture", settlement.Culture.StringId),
                            new XAttribute("isPause", Behavior.GetCultureRecord(settlement).isPause))
                            );

                        WriteCultureRatingRecord(doc, settlement);
                    }
                    catch
                    {
                        string error = $"Writing Settlement Error:\n Settlement: {settlement?.StringId}";
                        error += $"\nName: {settlement?.Name.ToString()}";
                        error += $"\nCulture: {settlement?.Culture?.StringId}";
                        throw (new XmlWritingException(error));
                    }
                }
                return doc;
            }


            // Sections are written in the order kingdoms, clans, settlements; only one save
            // happens, at the end.
            if (SubModule.Config.EnableChangeKingdomCulture)
            {
                xDocument = WriteKingdomCulture(xDocument);
            }

            if (SubModule.Config.EnableChangeClanCulture)
            {
                xDocument = WriteClanCulture(xDocument);
            }

            if (SubModule.Config.EnableChangeSettlementCulture)
            {
                xDocument = WriteSettlementCulture(xDocument);
            }


            xDocument.Save(filePath);
        }

        /// <summary>
        /// Attaches the entity's culture ratings to its element, which the caller must have added
        /// to root already; the lookup matches the first child of any kind with the same id.
        /// </summary>
        XDocument WriteCultureRatingRecord(XDocument doc, MBObjectBase mbObject)
        {
            XElement root = doc.Element("root");

            // An entity without a record gets one from CreateRecord, so every written element has
            // a rating child.
            CultureRecord record = Behavior.GetCultureRecord(mbObject) ?? Behavior.CreateRecord(mbObject, null, false);
            XElement ele = root.Elements().FirstOrDefault(x => x.Attribute("id").Value.Equals(mbObject.StringId));
            // Any existing rating child is removed, so each entry keeps a single one.
            if (ele.Elements().Count() > 0)
                ele.Element("rating").Remove();
            ele.Add(new XElement("rating", ""));

            XElement culture_rating = ele.Element("rating");
            foreach (var item in record.culturesRating)
            {
                // Each culture becomes one attribute named by its StringId. For example, ratings
                // a=0.5 and b=2 give <rating a="0.5" b="2" />, with numbers formatted invariantly
                // as GetCultureRating parses them.
                culture_rating.Add(new XAttribute(item.culture.StringId ?? "Error Culture", item.rating));
            }
            return doc;
        }

        internal string GetClanCultureStringId(Clan clan)
        {
            XDocument xDocument = XDocument.Load(filePath);
            var ele = xDocument.Element("root").Elements("clan").FirstOrDefault(x => x.Attribute("id").Value.Equals(clan.StringId));
            string culture_StringId = ele?.Attribute("culture").Value;

            // Returns an empty string, not null, when no clan entry has this id.
            return culture_StringId is null ? "" : culture_StringId;
        }

        internal string GetSettlementCultureStringId(Settlement settlement)
        {
            XDocument xDocument = XDocument.Load(filePath);
            var ele = xDocument.Element("root").Elements("settlement").FirstOrDefault(x => x.Attribute("id").Value.Equals(settlement.StringId));
            string culture_StringId = ele?.Attribute("culture").Value;

            // Returns an empty string when no settlement entry has this id.
            return culture_StringId is null ? "" : culture_StringId;
        }

        internal string GetKingdomCultureStringId(Kingdom kingdom)
        {
            XDocument xDocument = XDocument.Load(filePath);
            var ele = xDocument.Element("root").Elements("kingdom").FirstOrDefault(x => x.Attribute("id").Value.Equals(kingdom.StringId));
            string culture_StringId = ele?.Attribute("culture").Value;

            // Returns an empty string when no kingdom entry has this id.
            return culture_StringId is null ? "" : culture_StringId;
        }

        /// <summary>
        /// Rebuilds an entity's ratings from its rating attributes. Attributes whose name resolves
        /// to no culture are skipped, and the method returns null rather than an empty list when
        /// nothing is found.
        /// </summary>
        internal List<CultureRating> GetCultureRating(MBObjectBase mbObject)
        {
            List<CultureRating> res = new List<CultureRating>();
            XDocument xDocument = XDocument.Load(filePath);
            var ele = xDocument.Element("root").Elements().FirstOrDefault(x => x.Attribute("id").Value.Equals(mbObject.StringId));

            if (ele != null)
            {
                // An entry without a rating child yields an empty sequence instead of a null.
                IEnumerable<XAttribute> ratingAttributes = ele.Element("rating")?.Attributes() ?? new List<XAttribute>();
                foreach (XAttribute attribute in ratingAttributes)
                {
                    CultureObject culture = Behavior.GetCultureObject(attribute.Name.ToString());
                    if (culture != null)
                    {
                        float val = 0;
                        // On a parse failure TryParse sets val to 0, so a bad value is read as a
                        // zero rating.
                        float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out val);

                        CultureRating rating = new CultureRating(culture, val);
                        res.Add(rating);
                    }
                }

            }

            return res.Count > 0 ? res : null;
        }

        /// <summary>
        /// Only settlement entries carry isPause; other entries, and ids with no entry, give false.
        /// </summary>
        internal bool GetIsPause(MBObjectBase mbObject)
        {
            XDocument xDocument = XDocument.Load(filePath);
            var ele = xDocument.Element("root").Elements().FirstOrDefault(x => x.Attribute("id").Value.Equals(mbObject.StringId));

            if (ele != null)
            {
                if (ele.Attribute("isPause")?.Value == "true") return true;
                else return false;
            }

            return false;
        }
    }
}
