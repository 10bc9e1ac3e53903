// Stand-in for the Bitrave Azure Mobile Services client, which the game uses for its server's tables.
// Nothing goes over the network: the address given is kept only to name tables in error messages,
// and each table is a file under the data folder, azure/<row type name>.json, holding the next id
// and the rows (the row type's public properties and fields); a table without a file there starts
// from Settings/azure/<row type name>.json beside the program, the rows the server held before (the
// profiles and scores of the Facebook test user's friends). The table work is done at the call,
// and the answer (an inserted row's id, the found rows, an error) reaches the callback at the start
// of the next frame, as a server's reply would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Bitrave.Azure
{
    public enum AzureResponseStatus
    {
        OK,
        Success = OK,
        Failure,
    }

    public class AzureError
    {
        internal AzureError(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class AzureResponse<T>
    {
        internal AzureResponse(AzureResponseStatus status, T responseData, AzureError error)
        {
            Status = status;
            ResponseData = responseData;
            Error = error;
        }

        public AzureResponseStatus Status { get; private set; }
        public T ResponseData { get; private set; }
        public AzureError Error { get; private set; }
    }

    public class AzureMobileServices
    {
        private static readonly JsonSerializerOptions ms_json = new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        private readonly string m_url;

        /// <summary>Told of every failed call, besides the call's own callback.</summary>
        public Action<AzureResponse<object>> OnError;

        public AzureMobileServices(string url, string key)
        {
            m_url = url;
        }

        private class Table
        {
            public long NextId = 1;
            public List<JsonObject> Rows = new List<JsonObject>();
        }

        private static string TableFile(Type rowType)
        {
            return Path.Combine(Application.persistentDataPath, "azure", rowType.Name + ".json");
        }

        private static Table Load(Type rowType)
        {
            string file = TableFile(rowType);
            if (!File.Exists(file))
            {
                file = Path.Combine(AppContext.BaseDirectory, "Settings", "azure", rowType.Name + ".json");
            }
            return File.Exists(file) ? JsonSerializer.Deserialize<Table>(File.ReadAllText(file), ms_json) : new Table();
        }

        private static void Save(Type rowType, Table table)
        {
            string file = TableFile(rowType);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(table, ms_json));
        }

        /// <summary>The row type's id property or field ("Id" or "id").</summary>
        private static MemberInfo IdMember(Type rowType)
        {
            MemberInfo member = rowType.GetMembers(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => (m is PropertyInfo || m is FieldInfo) && string.Equals(m.Name, "id", StringComparison.OrdinalIgnoreCase));
            if (member == null)
            {
                throw new InvalidOperationException(rowType.Name + " has no id member");
            }
            return member;
        }

        private static long? GetId(object item, MemberInfo id)
        {
            object value = id is PropertyInfo ? ((PropertyInfo)id).GetValue(item) : ((FieldInfo)id).GetValue(item);
            return value == null ? (long?)null : Convert.ToInt64(value);
        }

        private static void SetId(object item, MemberInfo id, long value)
        {
            Type type = id is PropertyInfo ? ((PropertyInfo)id).PropertyType : ((FieldInfo)id).FieldType;
            object converted = Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
            if (id is PropertyInfo)
            {
                ((PropertyInfo)id).SetValue(item, converted);
            }
            else
            {
                ((FieldInfo)id).SetValue(item, converted);
            }
        }

        /// <summary>A row's value as text: a string as it is, a number as written ("42"); null when absent.</summary>
        private static string Text(JsonObject row, string name)
        {
            JsonNode node;
            if (!row.TryGetPropertyValue(name, out node) || node == null)
            {
                return null;
            }
            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        private string Failed(Type rowType, Exception e)
        {
            return m_url + "tables/" + rowType.Name + ": " + e.Message;
        }

        private void Reply(Action answer)
        {
            UnityPlayer.UnityApp.BeginInvoke(answer);
        }

        private void Answer(Action<string> callback, string error)
        {
            if (error != null && OnError != null)
            {
                OnError(new AzureResponse<object>(AzureResponseStatus.Failure, null, new AzureError(error)));
            }
            if (callback != null)
            {
                callback(error);
            }
        }

        private void Answer<T>(Action<AzureResponse<List<T>>> callback, List<T> rows, string error)
        {
            if (error != null && OnError != null)
            {
                OnError(new AzureResponse<object>(AzureResponseStatus.Failure, null, new AzureError(error)));
            }
            if (callback != null)
            {
                callback(error == null
                    ? new AzureResponse<List<T>>(AzureResponseStatus.OK, rows, null)
                    : new AzureResponse<List<T>>(AzureResponseStatus.Failure, null, new AzureError(error)));
            }
        }

        /// <summary>Stores a new row under the table's next id; the item gets that id with the answer (a null error).</summary>
        public void Insert<T>(T item, Action<string> callback = null, Dictionary<string, string> query = null)
        {
            MemberInfo idMember = IdMember(typeof(T));
            long id = 0;
            string error = null;
            try
            {
                if (GetId(item, idMember).HasValue)
                {
                    throw new InvalidOperationException("a new row must not carry an id");
                }
                Table table = Load(typeof(T));
                id = table.NextId++;
                JsonObject row = JsonSerializer.SerializeToNode(item, ms_json).AsObject();
                row[idMember.Name] = id;
                table.Rows.Add(row);
                Save(typeof(T), table);
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is InvalidOperationException)
            {
                error = Failed(typeof(T), e);
            }
            Reply(() =>
            {
                if (error == null)
                {
                    SetId(item, idMember, id);
                }
                Answer(callback, error);
            });
        }

        /// <summary>Replaces the row with the item's id by the item.</summary>
        public void Update<T>(T item, Action<string> callback = null, Dictionary<string, string> query = null)
        {
            string error = null;
            try
            {
                MemberInfo idMember = IdMember(typeof(T));
                Table table = Load(typeof(T));
                int index = table.Rows.FindIndex(r => Text(r, idMember.Name) == Convert.ToString(GetId(item, idMember)));
                if (index < 0)
                {
                    throw new InvalidOperationException("no row with id " + GetId(item, idMember));
                }
                table.Rows[index] = JsonSerializer.SerializeToNode(item, ms_json).AsObject();
                Save(typeof(T), table);
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is InvalidOperationException)
            {
                error = Failed(typeof(T), e);
            }
            Reply(() => Answer(callback, error));
        }

        /// <summary>Removes the row with the item's id.</summary>
        public void Delete<T>(T item, Action<string> callback = null)
        {
            string error = null;
            try
            {
                MemberInfo idMember = IdMember(typeof(T));
                Table table = Load(typeof(T));
                if (table.Rows.RemoveAll(r => Text(r, idMember.Name) == Convert.ToString(GetId(item, idMember))) == 0)
                {
                    throw new InvalidOperationException("no row with id " + GetId(item, idMember));
                }
                Save(typeof(T), table);
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is InvalidOperationException)
            {
                error = Failed(typeof(T), e);
            }
            Reply(() => Answer(callback, error));
        }

        /// <summary>The table's rows, narrowed by the server's query parameters (see Select).</summary>
        public void Read<T>(Action<AzureResponse<List<T>>> callback, Dictionary<string, string> query = null)
        {
            Find(null, callback, query);
        }

        /// <summary>The rows the expression holds for, widened or narrowed by the server's query parameters (see Select).</summary>
        public void Where<T>(Expression<Func<T, bool>> predicate, Action<AzureResponse<List<T>>> callback, Dictionary<string, string> query = null)
        {
            Find(predicate.Compile(), callback, query);
        }

        private void Find<T>(Func<T, bool> predicate, Action<AzureResponse<List<T>>> callback, Dictionary<string, string> query)
        {
            List<T> rows = null;
            string error = null;
            try
            {
                rows = Select(Load(typeof(T)).Rows, IdMember(typeof(T)).Name, predicate, query);
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is InvalidOperationException)
            {
                error = Failed(typeof(T), e);
            }
            Reply(() => Answer(callback, rows, error));
        }

        /// <summary>
        /// The rows the predicate holds for, then what the game's server scripts make of the custom
        /// query parameters: friendsOf=&lt;id&gt; adds the rows of that player's friends (a row whose
        /// fbid or xblid the other's fbfriends or xblfriends list names, either way round);
        /// friends=('1','2') keeps the rows of those PlayerIds; lb=&lt;board&gt; keeps that LBName's
        /// rows, each player's best only, highest HighScore first. Other parameters (friendsType)
        /// change nothing.
        /// </summary>
        private static List<T> Select<T>(List<JsonObject> rows, string idName, Func<T, bool> predicate, Dictionary<string, string> query)
        {
            IEnumerable<JsonObject> found = predicate == null ? rows : rows.Where(r => predicate(r.Deserialize<T>(ms_json))).ToList();
            string value;
            if (query != null && query.TryGetValue("friendsOf", out value))
            {
                JsonObject player = rows.FirstOrDefault(r => Text(r, idName) == value);
                if (player != null)
                {
                    found = found.Union(rows.Where(r => r != player && (Names(player, r) || Names(r, player))));
                }
            }
            if (query != null && query.TryGetValue("friends", out value))
            {
                HashSet<string> players = InList(value);
                found = found.Where(r => players.Contains(Text(r, "PlayerId")));
            }
            if (query != null && query.TryGetValue("lb", out value))
            {
                Func<JsonObject, double> score = r => double.Parse(Text(r, "HighScore") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
                found = found.Where(r => Text(r, "LBName") == value).GroupBy(r => Text(r, "PlayerId"))
                    .Select(g => g.OrderByDescending(score).First()).OrderByDescending(score);
            }
            return found.Select(r => r.Deserialize<T>(ms_json)).ToList();
        }

        /// <summary>Whether the player row's friend lists name the other row's Facebook or Xbox id.</summary>
        private static bool Names(JsonObject player, JsonObject other)
        {
            string fbid = Text(other, "fbid");
            string xblid = Text(other, "xblid");
            return (!string.IsNullOrEmpty(fbid) && InList(Text(player, "fbfriends")).Contains(fbid))
                || (!string.IsNullOrEmpty(xblid) && InList(Text(player, "xblfriends")).Contains(xblid));
        }

        /// <summary>The values of an SQL IN list such as ('a','it''s'): a and it's.</summary>
        private static HashSet<string> InList(string sql)
        {
            HashSet<string> values = new HashSet<string>();
            int i = string.IsNullOrEmpty(sql) ? -1 : sql.IndexOf('\'');
            while (i >= 0)
            {
                StringBuilder value = new StringBuilder();
                for (i++; i < sql.Length; i++)
                {
                    if (sql[i] == '\'')
                    {
                        if (i + 1 < sql.Length && sql[i + 1] == '\'')
                        {
                            value.Append('\'');
                            i++;
                            continue;
                        }
                        break;
                    }
                    value.Append(sql[i]);
                }
                values.Add(value.ToString());
                i = i + 1 < sql.Length ? sql.IndexOf('\'', i + 1) : -1;
            }
            return values;
        }
    }
}
