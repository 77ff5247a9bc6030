// Stand-in: the maker's web service — WMS.* (document types, documents, positions, methods, auto-complete, attachments).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public class AutoCompleteValue
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
    }

    public class Attachment
    {
        public string TableName { get; set; }
        public string KeyValue { get; set; }
        public int Ndor { get; set; }
        public string FileName { get; set; }
        public string FileId { get; set; }
        public string UserId { get; set; }
        /// <summary>Seed only: the text the seeded file holds.</summary>
        public string Text { get; set; }
        public double Ago { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// Document types, documents and positions are kept in their wire shape (the client's upper-case keys). A type's
    /// method may carry "Effect": {"Set": {contentKey: value}, "Color": "#RRGGBB", "Message": text, "Label": ZPL with
    /// {contentKey} placeholders}; the Effect is not sent to the client.
    /// </summary>
    public partial class Store
    {
        public const int WmsPageSize = 5;
        private const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fff";

        public List<JsonObject> ProcessTypes { get; private set; } = new List<JsonObject>();
        public List<JsonObject> Documents { get; private set; } = new List<JsonObject>();
        public List<JsonObject> Items { get; private set; } = new List<JsonObject>();
        public Dictionary<string, List<AutoCompleteValue>> AutoComplete { get; private set; } = new Dictionary<string, List<AutoCompleteValue>>();
        public List<Attachment> Attachments { get; private set; } = new List<Attachment>();

        private void LoadWms(JsonObject seed)
        {
            ProcessTypes = (seed["ProcessTypes"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
            Documents = (seed["Documents"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
            Items = (seed["Items"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
            foreach (var record in Documents.Concat(Items))
            {
                SetTime(record, MinutesAgo((double?)record["Ago"] ?? 0));
                record.Remove("Ago");
            }
            Documents.ForEach(d => Describe(d, DocProps(Str(d["TYPE"]))));
            foreach (var item in Items)
            {
                item["PROCESSTYPE"] = Str(DocById(Str(item["DOCUMENTID"]))?["TYPE"]);
                Describe(item, ItemProps(Str(item["PROCESSTYPE"]), Str(item["TYPE"])));
            }
            AutoComplete = SeedValue(seed, "AutoComplete", new Dictionary<string, List<AutoCompleteValue>>());
            Attachments = Seed<Attachment>(seed, "Attachments");
            foreach (var attachment in Attachments)
            {
                attachment.Time = MinutesAgo(attachment.Ago);
                attachment.FileId = AddFile(attachment.FileName, System.Text.Encoding.UTF8.GetBytes(attachment.Text ?? string.Empty), "text/plain");
            }
        }

        private static string Str(JsonNode node) => Call.Text(node);

        private static bool Flag(JsonNode node) => node is JsonValue value && value.TryGetValue<bool>(out var flag) && flag;

        private static DateTime TimeOf(JsonObject record) => Call.Date(Str(record["TIMESTAMP"]));

        private static void SetTime(JsonObject record, DateTime time) => record["TIMESTAMP"] = time.ToString(TimeFormat, CultureInfo.InvariantCulture);

        private static bool IsNew(string id) => string.IsNullOrEmpty(id) || id == "0";

        public JsonObject TypeOf(string type) => ProcessTypes.FirstOrDefault(t => Same(Str(t["ID"]), type));

        public JsonObject DocProps(string type) => TypeOf(type)?["PROCESSPROPERTIES"] as JsonObject;

        public JsonObject ItemProps(string type, string itemType) =>
            (TypeOf(type)?["PROCESSITEMPROPERTIES"] as JsonObject)?.FirstOrDefault(p => Same(p.Key, itemType)).Value as JsonObject;

        public JsonObject DocById(string id) => Documents.FirstOrDefault(d => Str(d["ID"]) == id);

        public JsonObject ItemById(string id) => Items.FirstOrDefault(i => Str(i["ID"]) == id);

        private static IEnumerable<JsonObject> FieldsOf(JsonObject props) => (props?["Fields"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        private static string FieldKey(JsonObject field) =>
            (string.IsNullOrEmpty(Str(field["FIELDALIAS"])) ? Str(field["CODE"]) : Str(field["FIELDALIAS"])).ToUpperInvariant();

        private static JsonObject ContentOf(JsonObject record)
        {
            if (!(record["CONTENT"] is JsonObject content))
            {
                record["CONTENT"] = content = new JsonObject();
            }
            return content;
        }

        /// <summary>A value kept in its field's type, as the seed keeps it: a number field's as a number (with a decimal point
        /// when the field has decimals, so a whole one reads as a fraction too), a date field's as yyyy-MM-dd (with the time
        /// for a date-time field); others as given.</summary>
        private static JsonNode Typed(JsonObject field, JsonNode value)
        {
            var text = Str(value);
            var type = Str(field?["TYPE"]);
            if (type == "N" && decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                return JsonValue.Create(((int?)field["PRECISION"] ?? 0) > 0 ? number + 0.0m : number);
            }
            var date = type == "D" ? Call.Date(text) : DateTime.MinValue;
            if (date != DateTime.MinValue)
            {
                return date.ToString(((int?)field["DATETIMEFORMAT"] ?? 0) == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return value?.DeepClone();
        }

        private static JsonNode Typed(JsonObject props, string key, JsonNode value) => Typed(FieldsOf(props).FirstOrDefault(f => Same(FieldKey(f), key)), value);

        /// <summary>A saved content with each value kept in its field's type.</summary>
        private static JsonObject TypedContent(JsonObject props, JsonObject content) =>
            new JsonObject(content.Select(p => KeyValuePair.Create(p.Key, Typed(props, p.Key, p.Value))));

        /// <summary>Fills what the server derives: description and grid from the fields shown in it, title, key value, sync flag.</summary>
        private static void Describe(JsonObject record, JsonObject props)
        {
            var content = ContentOf(record);
            var names = record["AUTOCOMPLETECONTENT"] as JsonObject;
            string Shown(JsonObject f) => Str(names?.FirstOrDefault(p => Same(p.Key, FieldKey(f))).Value) ?? Str(content[FieldKey(f)]);
            var fields = FieldsOf(props).ToList();
            var shown = fields.Where(f => Flag(f["VISIBLEINDESCRIPTION"]) && !string.IsNullOrEmpty(Shown(f))).ToList();
            record["DESCRIPTION"] = string.Join("<br/>", shown.Select(f => "<b>" + Str(f["DISPLAYNAME"]) + ":</b> " + Shown(f)));
            record["DESCRIPTIONINGRID"] = new JsonArray(shown.Select(f => (JsonNode)new JsonObject
            {
                ["Text"] = Str(f["DISPLAYNAME"]) + ": " + Shown(f),
                ["ColumnIndex"] = (int?)f["COLINDEX"] ?? 0,
                ["RowIndex"] = (int?)f["ROWINDEX"] ?? 0
            }).ToArray());
            var first = fields.FirstOrDefault();
            record["TITLE"] = first == null ? Str(record["QRCODE"]) : Str(content[FieldKey(first)]);
            record["KEYVALUE"] = Str(record["ID"]);
            record["IsSync"] = true;
            record["ISREADONLY"] = Flag(record["ISREADONLY"]);
            if (record["AUTOCOMPLETECONTENT"] == null)
            {
                record["AUTOCOMPLETECONTENT"] = new JsonObject();
            }
        }

        /// <summary>Field list with "=" defaults worked out: =TODAY, =NOW, =USER.</summary>
        private JsonArray ActualFields(JsonObject props, User user)
        {
            var fields = new JsonArray();
            foreach (var field in FieldsOf(props))
            {
                var copy = (JsonObject)field.DeepClone();
                var value = Str(field["DEFAULTVALUE"]);
                if (value != null && value.StartsWith("=", StringComparison.Ordinal))
                {
                    copy["DEFAULTVALUE"] = value.ToUpperInvariant() switch
                    {
                        "=TODAY" => DateTime.Today.ToString(TimeFormat, CultureInfo.InvariantCulture),
                        "=NOW" => Trim(DateTime.Now).ToString(TimeFormat, CultureInfo.InvariantCulture),
                        "=USER" => user?.Name,
                        _ => value.Substring(1)
                    };
                }
                fields.Add(copy);
            }
            return fields;
        }

        private void RegisterWms()
        {
            Add("WMS.GETPROCESSTYPES", true, c => Ok(
                ("PROCESSTYPES", ProcessTypes.Select(t =>
                {
                    var copy = (JsonObject)t.DeepClone();
                    foreach (var method in ((copy["PROCESSPROPERTIES"] as JsonObject)?["Methods"] as JsonArray ?? new JsonArray())
                        .Concat((copy["PROCESSITEMPROPERTIES"] as JsonObject ?? new JsonObject()).SelectMany(p => (p.Value?["Methods"] as JsonArray) ?? new JsonArray())))
                    {
                        (method as JsonObject)?.Remove("Effect");
                    }
                    return copy;
                }).ToList()),
                ("HUBBERPROPERTIES", Properties(c))));
            Add("WMS.GETPROCESSPOSITIONTYPES", true, c => Ok(("PROCESSITEMTYPES",
                ((TypeOf(c.S("ProcessType"))?["PROCESSITEMPROPERTIES"] as JsonObject) ?? new JsonObject())
                .Select(p => new Dictionary<string, object> { ["ID"] = p.Key, ["NAME"] = Str(p.Value?["Name"]), ["TABIMAGE"] = Str(p.Value?["TabImage"]) ?? string.Empty })
                .ToList())));
            Add("WMS.GETACTUALCONTENTFIELDS", true, c =>
            {
                var props = string.IsNullOrEmpty(c.S("processPositionId")) ? DocProps(c.S("processId")) : ItemProps(c.S("processId"), c.S("processPositionId"));
                return props == null ? Fail("Unknown document type") : Ok(("CONTENTFIELDS", ActualFields(props, c.User)));
            });
            Add("WMS.GETDOCUMENTSLIST", true, DocumentList);
            Add("WMS.GETDOCUMENTPOSITIONS", true, PositionList);
            Add("WMS.DOCUMENTSCANQR", true, ScanDocument);
            Add("WMS.POSITIONSCANCODE", true, ScanPosition);
            Add("WMS.SAVEDOCUMENT", true, c => SaveDocument(c, c.O("process")));
            Add("WMS.SAVEDOCUMENTPOSITION", true, c => SavePosition(c, c.O("item")));
            Add("WMS.MULTEDIT.ITEMSAVE", true, c =>
            {
                var items = (c.A("items") ?? new JsonArray()).OfType<JsonObject>().ToList();
                var first = ItemById(Str(items.FirstOrDefault()?["ID"]));
                var method = first == null ? null : MethodOf(ItemProps(Str(first["PROCESSTYPE"]), Str(first["TYPE"])), c.S("code"));
                if (method == null)
                {
                    return Fail("Unknown method");
                }
                var keys = (method["FIELDSLISTFORMULTIEDITING"] as JsonArray ?? new JsonArray()).Select(k => Str(k).ToUpperInvariant()).ToList();
                foreach (var given in items)
                {
                    var item = ItemById(Str(given["ID"]));
                    if (item == null)
                    {
                        continue;
                    }
                    foreach (var key in keys)
                    {
                        var value = (given["CONTENT"] as JsonObject)?.FirstOrDefault(p => Same(p.Key, key)).Value;
                        ContentOf(item)[key] = Typed(ItemProps(Str(item["PROCESSTYPE"]), Str(item["TYPE"])), key, value);
                    }
                    Describe(item, ItemProps(Str(item["PROCESSTYPE"]), Str(item["TYPE"])));
                }
                return Ok(("PRINTLABELS", new List<string>()));
            });
            Add("WMS.DELETEDOCUMENT", true, c =>
            {
                var doc = DocById(Str(c.O("process")?["ID"]));
                var access = DocProps(Str(doc?["TYPE"]))?["AccessParams"];
                if (doc == null || !Flag(access?["CanDelete"]))
                {
                    return Fail("The document cannot be deleted");
                }
                Documents.Remove(doc);
                Items.RemoveAll(i => Str(i["DOCUMENTID"]) == Str(doc["ID"]));
                return Ok();
            });
            Add("WMS.DELETEDOCUMENTPOSITION", true, c =>
            {
                var item = ItemById(Str(c.O("item")?["ID"]));
                var access = item == null ? null : ItemProps(Str(item["PROCESSTYPE"]), Str(item["TYPE"]))?["AccessParams"];
                if (item == null || !Flag(access?["CanDelete"]))
                {
                    return Fail("The position cannot be deleted");
                }
                RemoveItem(item);
                return Ok();
            });
            Add("WMS.CALLPROCESSMETHOD", true, c => ProcessMethod(c, new[] { c.O("process") }));
            Add("WMS.CALLPROCESSMETHOD.MULTIPLE", true, c => ProcessMethod(c, (c.A("processes") ?? new JsonArray()).OfType<JsonObject>()));
            Add("WMS.CALLITEMMETHOD", true, c => ItemMethod(c, new[] { c.O("item") }));
            Add("WMS.CALLITEMMETHOD.MULTIPLE", true, c => ItemMethod(c, (c.A("items") ?? new JsonArray()).OfType<JsonObject>()));
            Add("WMS.MULTIPLE.CHOOSEPROCESS", true, c =>
                DocById(Str(c.O("Process")?["ID"])) == null ? Fail("The document was deleted") : Ok(("REREAD", false)));
            Add("WMS.MULTIPLE.CHOOSEITEM", true, c =>
                ItemById(Str(c.O("Item")?["ID"])) == null ? Fail("The position was deleted") : Ok(("REREAD", false)));
            Add("WMS.CALLPROCESSAUTOCOMPLETE", true, Suggest);
            Add("WMS.CALLITEMAUTOCOMPLETE", true, Suggest);
            Add("WMS.CALLFILTERAUTOCOMPLETE", true, Suggest);

            Add("ATTACHMENTS.GETLIST", true, c => Attachments
                .Where(a => Same(a.TableName, c.S("tableName")) && a.KeyValue == c.S("keyValue"))
                .OrderBy(a => a.Ndor)
                .Select(a => new Dictionary<string, object>
                {
                    ["Ndor"] = a.Ndor,
                    ["FileName"] = a.FileName,
                    ["User"] = Users.FirstOrDefault(u => u.Id == a.UserId)?.Name,
                    ["DateTimeAdd"] = a.Time,
                    ["IsMy"] = a.UserId == c.User.Id,
                    ["FileExt"] = System.IO.Path.GetExtension(a.FileName ?? string.Empty).TrimStart('.')
                }).ToList());
            Add("GETATTACHMENT", true, c =>
            {
                var attachment = Attachments.FirstOrDefault(a => Same(a.TableName, c.S("tableName")) && a.KeyValue == c.S("keyValue") && a.Ndor == c.I("ndor"));
                if (attachment == null || !Files.TryGetValue(attachment.FileId, out var file))
                {
                    return Fail("The attachment was deleted");
                }
                return Ok(("FILENAME", attachment.FileName), ("FILEEXT", System.IO.Path.GetExtension(attachment.FileName ?? string.Empty).TrimStart('.')),
                          ("URL", c.BaseUrl + "/Files/" + Uri.EscapeDataString(file.Name)), ("DATA", Convert.ToBase64String(file.Data)));
            });
        }

        /// <summary>Adds an uploaded file to a record's attachments and gives its number.</summary>
        public int Attach(string tableName, string keyValue, string fileId, string fileName, User user)
        {
            var attachment = new Attachment
            {
                TableName = tableName, KeyValue = keyValue, FileId = fileId, FileName = fileName, UserId = user.Id, Time = Trim(DateTime.Now),
                Ndor = Attachments.Where(a => Same(a.TableName, tableName) && a.KeyValue == keyValue).Select(a => a.Ndor).DefaultIfEmpty(0).Max() + 1
            };
            Attachments.Add(attachment);
            return attachment.Ndor;
        }

        private static bool Matches(JsonObject record, string query) =>
            string.IsNullOrWhiteSpace(query) || Has(Str(record["QRCODE"]), query.Trim()) || Has(Str(record["TITLE"]), query.Trim()) ||
            ContentOf(record).Concat(record["AUTOCOMPLETECONTENT"] as JsonObject ?? new JsonObject()).Any(p => Has(Str(p.Value), query.Trim()));

        /// <summary>AdditionalFilter: {contentKey: {ComparisonType 1 More, 2 Less, 3 Equally, 4 NotEqual, 5 Contains, 6 Between; FirstValue; SecondValue}}.</summary>
        private static bool Passes(JsonObject record, JsonObject filter)
        {
            foreach (var (key, node) in filter ?? new JsonObject())
            {
                var rule = node as JsonObject;
                var kind = (int?)rule?["ComparisonType"] ?? 0;
                var value = Str(ContentOf(record).FirstOrDefault(p => Same(p.Key, key)).Value) ?? string.Empty;
                var first = Str(rule?["FirstValue"]) ?? string.Empty;
                var second = Str(rule?["SecondValue"]) ?? string.Empty;
                var ok = kind switch
                {
                    1 => Compare(value, first) > 0,
                    2 => Compare(value, first) < 0,
                    3 => Compare(value, first) == 0,
                    4 => Compare(value, first) != 0,
                    5 => Has(value, first),
                    6 => Compare(value, first) >= 0 && Compare(value, second) <= 0,
                    _ => true
                };
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>As numbers, else as dates, else as text.</summary>
        private static int Compare(string a, string b)
        {
            if (decimal.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out var x) && decimal.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out var y))
            {
                return x.CompareTo(y);
            }
            var da = Call.Date(a);
            var db = Call.Date(b);
            if (da != DateTime.MinValue && db != DateTime.MinValue)
            {
                return da.Date.CompareTo(db.Date);
            }
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The newest page when the time is empty; Direction 1 older than the time, 0 newer than it.</summary>
        private static (List<JsonObject> Page, int Remaining) Page(List<JsonObject> records, DateTime time, int direction)
        {
            IEnumerable<JsonObject> page;
            if (IsStart(time))
            {
                page = records.OrderByDescending(TimeOf).Take(WmsPageSize);
            }
            else if (direction == 1)
            {
                page = records.Where(r => TimeOf(r) < time).OrderByDescending(TimeOf).Take(WmsPageSize);
            }
            else
            {
                page = records.Where(r => TimeOf(r) > time).OrderByDescending(TimeOf);
            }
            var list = page.ToList();
            var oldest = list.Count > 0 ? list.Min(TimeOf) : time;
            return (list, IsStart(oldest) ? 0 : records.Count(r => TimeOf(r) < oldest));
        }

        private object DocumentList(Call c)
        {
            var p = c.O("params") ?? new JsonObject();
            var docs = Documents.Where(d => Same(Str(d["TYPE"]), Str(p["ProcessTypeCode"])));
            if (!string.IsNullOrEmpty(Str(p["DocumentId"])))
            {
                docs = docs.Where(d => Str(d["ID"]) == Str(p["DocumentId"]));
            }
            var found = docs.Where(d => Matches(d, Str(p["Query"])) && (string.IsNullOrEmpty(Str(p["Qr"])) || Same(Str(d["QRCODE"]), Str(p["Qr"]))) &&
                                        Passes(d, p["AdditionalFilter"] as JsonObject)).ToList();
            var (page, remaining) = Page(found, Call.Date(Str(p["SearchDateTime"])), (int?)p["Direction"] ?? 0);
            return Ok(("COLLECTION", page.Select(d => d.DeepClone()).ToList()),
                      ("HASMOREDATA", remaining > 0), ("PROCQT", found.Count), ("RMPROCQT", remaining), ("SHOWLOAD", true), ("LOADTITLE", "Documents"));
        }

        private object PositionList(Call c)
        {
            var p = c.O("params") ?? new JsonObject();
            var parent = Str(p["ParentItemId"]);
            var found = Items.Where(i => Str(i["DOCUMENTID"]) == Str(p["DocumentId"]) && Same(Str(i["TYPE"]), Str(p["ProcessPositionTypeCode"])) &&
                                         (string.IsNullOrEmpty(parent) ? string.IsNullOrEmpty(Str(i["ParentItemId"])) : Str(i["ParentItemId"]) == parent) &&
                                         (string.IsNullOrEmpty(Str(p["ItemId"])) || Str(i["ID"]) == Str(p["ItemId"])) &&
                                         Matches(i, Str(p["SearchQuery"])) && Passes(i, p["AdditionalFilter"] as JsonObject)).ToList();
            var (page, remaining) = Page(found, Call.Date(Str(p["SearchDateTime"])), (int?)p["Direction"] ?? 0);
            return Ok(("COLLECTION", page.Select(ItemJson).ToList()),
                      ("HASMOREDATA", remaining > 0), ("POSQT", found.Count), ("RMPOSQT", remaining), ("SHOWLOAD", true), ("LOADTITLE", "Positions"));
        }

        private JsonObject ItemJson(JsonObject item)
        {
            var copy = (JsonObject)item.DeepClone();
            copy["HasChildren"] = Items.Any(i => Str(i["ParentItemId"]) == Str(item["ID"]));
            return copy;
        }

        /// <summary>No per-record field properties are kept, so their key is left out (the client reads a missing one as none).</summary>
        private static object Collection(IEnumerable<JsonObject> records) =>
            Ok(("COLLECTION", records.ToList()), ("HASMOREDATA", false), ("SHOWLOAD", false));

        /// <summary>Defaults of the fields, with the scanned code in the first field that takes scans (else the first field).</summary>
        private JsonObject NewContent(JsonObject props, string code, User user)
        {
            var content = new JsonObject();
            foreach (var field in ActualFields(props, user).OfType<JsonObject>())
            {
                if (field["DEFAULTVALUE"] != null)
                {
                    content[FieldKey(field)] = Typed(field, field["DEFAULTVALUE"]);
                }
            }
            var target = FieldsOf(props).FirstOrDefault(f => Flag(f["CANSCANQR"])) ?? FieldsOf(props).FirstOrDefault();
            if (target != null && code != null)
            {
                content[FieldKey(target)] = code;
            }
            return content;
        }

        private object ScanDocument(Call c)
        {
            var type = Str(c.O("Process")?["TYPE"]);
            var code = c.S("ScannedQrCode")?.Trim();
            var props = DocProps(type);
            if (props == null || string.IsNullOrEmpty(code))
            {
                return Fail("Nothing to scan");
            }
            var openType = (int?)TypeOf(type)["OPENTYPE"] ?? 0;
            var doc = Documents.FirstOrDefault(d => Same(Str(d["TYPE"]), type) && (Same(Str(d["QRCODE"]), code) || ContentOf(d).Any(p => Same(Str(p.Value), code))));
            var created = doc == null;
            if (created)
            {
                if (!Flag(props["AccessParams"]?["CanAdd"]))
                {
                    return Fail("No document with the code " + code);
                }
                doc = new JsonObject { ["ID"] = NewId("d"), ["TYPE"] = Str(TypeOf(type)["ID"]), ["QRCODE"] = code, ["CONTENT"] = NewContent(props, code, c.User), ["STRIPHEXCOLOR"] = "#77D065" };
                SetTime(doc, Trim(DateTime.Now));
                Describe(doc, props);
                Documents.Add(doc);
                PushDocument(doc);
            }
            return Ok(("PROCESSCOLLECTION", Collection(new[] { (JsonObject)doc.DeepClone() })), ("PROCESSTOLOCATE", doc.DeepClone()),
                      ("REREAD", created), ("SHOWEDITSCREEN", created || openType == 2), ("OPENPOSITIONS", !created && openType == 0));
        }

        private object ScanPosition(Call c)
        {
            var given = c.O("Item") ?? new JsonObject();
            var doc = DocById(Str(given["DOCUMENTID"]) ?? Str(c.O("Process")?["ID"]));
            var itemType = c.S("itemPositionTypeId") ?? Str(given["TYPE"]);
            var parentId = IsNew(Str(given["ID"])) ? null : Str(given["ID"]);
            var props = doc == null ? null : ItemProps(Str(doc["TYPE"]), itemType);
            var code = c.S("Code")?.Trim();
            if (props == null || string.IsNullOrEmpty(code))
            {
                return Fail("Nothing to scan");
            }
            var item = Items.FirstOrDefault(i => Str(i["DOCUMENTID"]) == Str(doc["ID"]) && Same(Str(i["TYPE"]), itemType) && (Str(i["ParentItemId"]) ?? string.Empty) == (parentId ?? string.Empty) &&
                                                 (Same(Str(i["QRCODE"]), code) || ContentOf(i).Any(p => Same(Str(p.Value), code))));
            var created = item == null;
            if (created)
            {
                if (!Flag(props["AccessParams"]?["CanAdd"]))
                {
                    return Fail("No position with the code " + code);
                }
                item = new JsonObject
                {
                    ["ID"] = NewId("i"), ["DOCUMENTID"] = Str(doc["ID"]), ["TYPE"] = itemType, ["PROCESSTYPE"] = Str(doc["TYPE"]),
                    ["QRCODE"] = code, ["CONTENT"] = NewContent(props, code, c.User), ["ParentItemId"] = parentId,
                    ["ParentItemType"] = parentId == null ? null : Str(ItemById(parentId)?["TYPE"]), ["ChildOpeningType"] = ChildOpening(Str(doc["TYPE"]), itemType)
                };
                SetTime(item, Trim(DateTime.Now));
                Items.Add(item);
            }
            else if (ContentOf(item)["QTY"] != null)
            {
                ContentOf(item)["QTY"] = (decimal.TryParse(Str(ContentOf(item)["QTY"]), NumberStyles.Any, CultureInfo.InvariantCulture, out var qty) ? qty : 0) + 1;
            }
            Describe(item, props);
            PushItem(item);
            return Ok(("ITEMCOLLECTION", Collection(new[] { ItemJson(item) })), ("ITEMTOLOCATE", ItemJson(item)),
                      ("REREAD", true), ("SHOWEDITSCREEN", created));
        }

        private static string Missing(JsonObject props, JsonObject content) => string.Join(", ", FieldsOf(props)
            .Where(f => Flag(f["REQUIRED"]) && string.IsNullOrWhiteSpace(Str(content.FirstOrDefault(p => Same(p.Key, FieldKey(f))).Value)))
            .Select(f => Str(f["DISPLAYNAME"])));

        private object SaveDocument(Call c, JsonObject given)
        {
            var type = Str(given?["TYPE"]);
            var props = DocProps(type);
            if (props == null)
            {
                return Fail("Unknown document type");
            }
            var content = given["CONTENT"] as JsonObject ?? new JsonObject();
            var missing = Missing(props, content);
            if (missing.Length > 0)
            {
                return Fail("Fill in: " + missing);
            }
            var doc = IsNew(Str(given["ID"])) ? null : DocById(Str(given["ID"]));
            if (doc == null)
            {
                if (!IsNew(Str(given["ID"])) || !Flag(props["AccessParams"]?["CanAdd"]))
                {
                    return Fail("The document cannot be saved");
                }
                doc = new JsonObject { ["ID"] = NewId("d"), ["TYPE"] = Str(TypeOf(type)["ID"]), ["QRCODE"] = Str(given["QRCODE"]), ["STRIPHEXCOLOR"] = Str(given["STRIPHEXCOLOR"]) ?? "#77D065" };
                SetTime(doc, Trim(DateTime.Now));
                Documents.Add(doc);
            }
            else if (!Flag(props["AccessParams"]?["CanEdit"]) || Flag(doc["ISREADONLY"]))
            {
                return Fail("The document cannot be changed");
            }
            doc["CONTENT"] = TypedContent(props, content);
            if (given["AUTOCOMPLETECONTENT"] is JsonObject auto)
            {
                doc["AUTOCOMPLETECONTENT"] = auto.DeepClone();
            }
            Describe(doc, props);
            PushDocument(doc);
            return Ok(("PRINTLABELS", new List<string>()), ("ID", Str(doc["ID"])));
        }

        private object SavePosition(Call c, JsonObject given)
        {
            var doc = DocById(Str(given?["DOCUMENTID"]));
            var itemType = Str(given?["TYPE"]);
            var props = doc == null ? null : ItemProps(Str(doc["TYPE"]), itemType);
            if (props == null)
            {
                return Fail("Unknown document or position type");
            }
            var content = given["CONTENT"] as JsonObject ?? new JsonObject();
            var missing = Missing(props, content);
            if (missing.Length > 0)
            {
                return Fail("Fill in: " + missing);
            }
            var item = IsNew(Str(given["ID"])) ? null : ItemById(Str(given["ID"]));
            if (item == null)
            {
                if (!IsNew(Str(given["ID"])) || !Flag(props["AccessParams"]?["CanAdd"]))
                {
                    return Fail("The position cannot be saved");
                }
                item = new JsonObject
                {
                    ["ID"] = NewId("i"), ["DOCUMENTID"] = Str(doc["ID"]), ["TYPE"] = itemType, ["PROCESSTYPE"] = Str(doc["TYPE"]), ["QRCODE"] = Str(given["QRCODE"]),
                    ["ParentItemId"] = IsNew(Str(given["ParentItemId"])) ? null : Str(given["ParentItemId"]), ["ParentItemType"] = Str(given["ParentItemType"]), ["ChildOpeningType"] = ChildOpening(Str(doc["TYPE"]), itemType)
                };
                SetTime(item, Trim(DateTime.Now));
                Items.Add(item);
            }
            else if (!Flag(props["AccessParams"]?["CanEdit"]) || Flag(item["ISREADONLY"]))
            {
                return Fail("The position cannot be changed");
            }
            item["CONTENT"] = TypedContent(props, content);
            if (given["AUTOCOMPLETECONTENT"] is JsonObject auto)
            {
                item["AUTOCOMPLETECONTENT"] = auto.DeepClone();
            }
            Describe(item, props);
            PushItem(item);
            return Ok(("PRINTLABELS", new List<string>()), ("ID", Str(item["ID"])));
        }

        /// <summary>"C" (a tap opens the children) for a position type that has child types, else blank.</summary>
        private string ChildOpening(string type, string itemType) =>
            ((TypeOf(type)?["PROCESSITEMPROPERTIES"] as JsonObject) ?? new JsonObject()).Any(p => Same(Str(p.Value?["ParentItemType"]), itemType)) ? "C" : string.Empty;

        private void RemoveItem(JsonObject item)
        {
            Items.Remove(item);
            Items.Where(i => Str(i["ParentItemId"]) == Str(item["ID"])).ToList().ForEach(RemoveItem);
        }

        private static JsonObject MethodOf(JsonObject props, string code) =>
            (props?["Methods"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(m => Same(Str(m["Code"]), code));

        /// <summary>Applies a method's Effect to a record and gives its label (placeholders filled), if any.</summary>
        private static string Apply(JsonObject method, JsonObject record)
        {
            var effect = method["Effect"] as JsonObject ?? new JsonObject();
            foreach (var (key, value) in effect["Set"] as JsonObject ?? new JsonObject())
            {
                ContentOf(record)[key.ToUpperInvariant()] = value?.DeepClone();
            }
            if (effect["Color"] != null)
            {
                record["STRIPHEXCOLOR"] = Str(effect["Color"]);
            }
            var label = Str(effect["Label"]);
            if (label != null)
            {
                foreach (var (key, value) in ContentOf(record))
                {
                    label = label.Replace("{" + key + "}", Str(value), StringComparison.OrdinalIgnoreCase);
                }
            }
            return label;
        }

        private object ProcessMethod(Call c, IEnumerable<JsonObject> given)
        {
            var docs = given.Select(g => DocById(Str(g?["ID"]))).ToList();
            if (docs.Count == 0 || docs.Any(d => d == null))
            {
                return Fail("The document was deleted");
            }
            var props = DocProps(Str(docs[0]["TYPE"]));
            var method = MethodOf(props, c.S("code"));
            if (method == null)
            {
                return Fail("Unknown method " + c.S("code"));
            }
            var labels = docs.Select(d => Apply(method, d)).Where(l => l != null).ToList();
            docs.ForEach(d => Describe(d, props));
            var message = Str(method["Effect"]?["Message"]) ?? Str(method["Name"]) + ": done";
            return Ok(("PROCESS", docs[0].DeepClone()), ("SUCCESSMESSAGE", docs.Count > 1 ? message + " (" + docs.Count + ")" : message),
                      ("ZPLLABEL", labels.Count == 0 ? null : string.Concat(labels)), ("REREAD", true));
        }

        private object ItemMethod(Call c, IEnumerable<JsonObject> given)
        {
            var items = given.Select(g => ItemById(Str(g?["ID"]))).ToList();
            if (items.Count == 0 || items.Any(i => i == null))
            {
                return Fail("The position was deleted");
            }
            var props = ItemProps(Str(items[0]["PROCESSTYPE"]), Str(items[0]["TYPE"]));
            var method = MethodOf(props, c.S("code"));
            if (method == null)
            {
                return Fail("Unknown method " + c.S("code"));
            }
            var labels = items.Select(i => Apply(method, i)).Where(l => l != null).ToList();
            items.ForEach(i => Describe(i, props));
            var message = Str(method["Effect"]?["Message"]) ?? Str(method["Name"]) + ": done";
            return Ok(("ITEM", ItemJson(items[0])), ("SUCCESSMESSAGE", items.Count > 1 ? message + " (" + items.Count + ")" : message),
                      ("ZPLLABEL", labels.Count == 0 ? null : string.Concat(labels)), ("REREAD", true));
        }

        /// <summary>Values: the seeded values of the field whose code, name or barcode contains the typed text.</summary>
        private object Suggest(Call c)
        {
            var key = AutoComplete.Keys.FirstOrDefault(k => Same(k, c.S("FieldCode")));
            var text = c.S("FieldValue")?.Trim() ?? string.Empty;
            var values = key == null ? new List<AutoCompleteValue>() : AutoComplete[key].Where(v => Has(v.Code, text) || Has(v.Name, text) || Has(v.Barcode, text) || text.Length == 0).ToList();
            return Ok(("Values", values), ("MostSuitableValue", values.FirstOrDefault(v => Same(v.Code, text) || Same(v.Barcode, text)) ?? values.FirstOrDefault()));
        }

        /// <summary>Action "NewProcessAdded" + type, payload TIMESTAMP (increasing), ID, TYPE; to everyone signed in.</summary>
        private void PushDocument(JsonObject doc)
        {
            Push(Users.Select(u => u.Id), "NewProcessAdded" + Str(doc["TYPE"]), "New document " + Str(doc["TITLE"]),
                 new Dictionary<string, object> { ["TIMESTAMP"] = NextPushTime(), ["ID"] = Str(doc["ID"]), ["TYPE"] = Str(doc["TYPE"]) });
        }

        /// <summary>Action "NewItemAdded" + process type + document id, payload TIMESTAMP, ID, DOCUMENTID, TYPE.</summary>
        private void PushItem(JsonObject item)
        {
            Push(Users.Select(u => u.Id), "NewItemAdded" + Str(item["PROCESSTYPE"]) + Str(item["DOCUMENTID"]), "New position " + Str(item["TITLE"]),
                 new Dictionary<string, object> { ["TIMESTAMP"] = NextPushTime(), ["ID"] = Str(item["ID"]), ["DOCUMENTID"] = Str(item["DOCUMENTID"]), ["TYPE"] = Str(item["TYPE"]) });
        }

        private DateTime _lastPushTime;

        /// <summary>The client drops a push whose stamp is not newer than the last one, so each stamp is later.</summary>
        private DateTime NextPushTime()
        {
            var now = Trim(DateTime.Now);
            _lastPushTime = now > _lastPushTime ? now : _lastPushTime.AddMilliseconds(1);
            return _lastPushTime;
        }
    }
}
