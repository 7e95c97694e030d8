// Stand-in for a MongoDB server (none can be had here): speaks MongoDB's wire protocol on 127.0.0.1 to the real
// MongoDB.Driver and keeps the databases in memory. It answers what the driver sends for AUpload's calls: the
// handshake, ping, endSessions, killCursors, listCollections, create, createIndexes, listIndexes, insert, find,
// aggregate ($match, $skip, $limit, $group with $sum), update ($set, $inc of whole numbers) and delete, with $and and $or in
// filters; anything else answers an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace StandIns
{
    public class MongoStandIn : IDisposable
    {
        private class Collection
        {
            public List<BsonDocument> Docs = new List<BsonDocument>();
            public List<BsonDocument> Indexes = new List<BsonDocument> { new BsonDocument { { "v", 2 }, { "key", new BsonDocument("_id", 1) }, { "name", "_id_" } } };
        }

        private readonly Dictionary<string, Dictionary<string, Collection>> _dbs = new Dictionary<string, Dictionary<string, Collection>>();
        private readonly TcpListener _listener;
        private int _connections;

        public int Port { get; }

        public static MongoStandIn Start(int port = 0) => new MongoStandIn(port);

        private MongoStandIn(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public void Dispose() => _listener.Stop();

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                var id = Interlocked.Increment(ref _connections);
                _ = Task.Run(() => Serve(client, id));
            }
        }

        private void Serve(TcpClient client, int connectionId)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new BinaryReader(stream);
                try
                {
                    while (true)
                    {
                        int length = reader.ReadInt32(), requestId = reader.ReadInt32();
                        reader.ReadInt32();
                        int opCode = reader.ReadInt32();
                        var body = reader.ReadBytes(length - 16);
                        byte[] reply = opCode switch
                        {
                            2004 => Reply(requestId, Query(body, connectionId)),
                            2013 => Msg(requestId, Command(ReadMsg(body), connectionId)),
                            _ => throw new InvalidDataException("opCode " + opCode),
                        };
                        stream.Write(reply);
                    }
                }
                catch (Exception) { }
            }
        }

        // OP_QUERY: flags, collection name, skip, return, then the command document.
        private BsonDocument Query(byte[] body, int connectionId)
        {
            int pos = 4;
            while (body[pos] != 0) pos++;
            pos += 9;
            return Command(BsonSerializer.Deserialize<BsonDocument>(body.AsSpan(pos).ToArray()), connectionId);
        }

        // OP_MSG: flags, then a kind-0 body and kind-1 document sequences, each added to the body under its identifier.
        private static BsonDocument ReadMsg(byte[] body)
        {
            uint flags = BitConverter.ToUInt32(body, 0);
            int end = body.Length - ((flags & 1) != 0 ? 4 : 0), pos = 4;
            BsonDocument command = null;
            var sequences = new List<(string, BsonArray)>();
            while (pos < end)
            {
                byte kind = body[pos++];
                if (kind == 0)
                {
                    int size = BitConverter.ToInt32(body, pos);
                    command = BsonSerializer.Deserialize<BsonDocument>(body.AsSpan(pos, size).ToArray());
                    pos += size;
                }
                else
                {
                    int size = BitConverter.ToInt32(body, pos), stop = pos + size, nameEnd = pos + 4;
                    while (body[nameEnd] != 0) nameEnd++;
                    var name = Encoding.UTF8.GetString(body, pos + 4, nameEnd - pos - 4);
                    var docs = new BsonArray();
                    for (pos = nameEnd + 1; pos < stop;)
                    {
                        int dsize = BitConverter.ToInt32(body, pos);
                        docs.Add(BsonSerializer.Deserialize<BsonDocument>(body.AsSpan(pos, dsize).ToArray()));
                        pos += dsize;
                    }
                    sequences.Add((name, docs));
                }
            }
            foreach (var (name, docs) in sequences) command[name] = docs;
            return command;
        }

        private static byte[] Reply(int responseTo, BsonDocument doc)
        {
            var bytes = doc.ToBson();
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(16 + 20 + bytes.Length); w.Write(0); w.Write(responseTo); w.Write(1);
            w.Write(0); w.Write(0L); w.Write(0); w.Write(1); w.Write(bytes);
            return ms.ToArray();
        }

        private static byte[] Msg(int responseTo, BsonDocument doc)
        {
            var bytes = doc.ToBson();
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(16 + 5 + bytes.Length); w.Write(0); w.Write(responseTo); w.Write(2013);
            w.Write(0); w.Write((byte)0); w.Write(bytes);
            return ms.ToArray();
        }

        private BsonDocument Command(BsonDocument cmd, int connectionId)
        {
            var name = cmd.GetElement(0).Name;
            var db = cmd.GetValue("$db", "admin").AsString;
            try
            {
                lock (_dbs)
                    return Run(name, cmd, db, connectionId).Add("ok", 1.0);
            }
            catch (NotSupportedException e)
            {
                return new BsonDocument { { "ok", 0.0 }, { "errmsg", e.Message }, { "code", 59 }, { "codeName", "CommandNotFound" } };
            }
        }

        private BsonDocument Run(string name, BsonDocument cmd, string db, int connectionId)
        {
            switch (name.ToLowerInvariant())
            {
                case "ismaster":
                case "hello":
                    return new BsonDocument
                    {
                        { "helloOk", true }, { name == "hello" ? "isWritablePrimary" : "ismaster", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow }, { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", connectionId },
                        { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "readOnly", false },
                    };
                case "ping":
                case "endsessions":
                case "killcursors":
                    return new BsonDocument();
                case "listcollections":
                    var filter = cmd.GetValue("filter", new BsonDocument()).AsBsonDocument;
                    return Cursor(db, "$cmd.listCollections", Db(db).Keys
                        .Select(x => new BsonDocument { { "name", x }, { "type", "collection" }, { "options", new BsonDocument() }, { "info", new BsonDocument("readOnly", false) } })
                        .Where(x => Matches(x, filter)));
            }
            // Any collection asked for is created here, so reads such as find, aggregate or
            // listIndexes on a new name create it and it then shows in listCollections; MongoDB
            // creates nothing on a read and fails listIndexes on a missing collection with
            // NamespaceNotFound.
            var coll = Coll(db, cmd[0].AsString);
            switch (name)
            {
                case "create":
                    return new BsonDocument();
                case "createIndexes":
                    int before = coll.Indexes.Count;
                    foreach (BsonDocument index in cmd["indexes"].AsBsonArray)
                        if (!coll.Indexes.Any(x => x["name"] == index["name"]))
                            coll.Indexes.Add(new BsonDocument("v", 2).AddRange(index));
                    return new BsonDocument { { "numIndexesBefore", before }, { "numIndexesAfter", coll.Indexes.Count }, { "createdCollectionAutomatically", false } };
                case "listIndexes":
                    return Cursor(db, cmd[0].AsString, coll.Indexes);
                case "insert":
                    foreach (BsonDocument doc in cmd["documents"].AsBsonArray)
                    {
                        // The stub makes no unique check, so a second document with an existing
                        // _id is stored too, where MongoDB rejects it with duplicate key error
                        // 11000; unique indexes from createIndexes are recorded but not enforced.
                        if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                        coll.Docs.Add(doc);
                    }
                    return new BsonDocument("n", cmd["documents"].AsBsonArray.Count);
                case "find":
                    // Sort, projection and batchSize are ignored here: whole documents come back
                    // in insertion order, all in the first batch with cursor id 0, unlike MongoDB,
                    // which applies them and serves later batches through getMore.
                    IEnumerable<BsonDocument> found = coll.Docs.Where(x => Matches(x, cmd.GetValue("filter", new BsonDocument()).AsBsonDocument));
                    if (cmd.GetValue("skip", 0).ToInt32() > 0) found = found.Skip(cmd["skip"].ToInt32());
                    if (cmd.GetValue("limit", 0).ToInt32() != 0) found = found.Take(Math.Abs(cmd["limit"].ToInt32()));
                    return Cursor(db, cmd[0].AsString, found);
                case "aggregate":
                    return Cursor(db, cmd[0].AsString, Aggregate(coll.Docs, cmd["pipeline"].AsBsonArray));
                case "update":
                    int n = 0, modified = 0;
                    // The upsert flag is ignored, so an update matching nothing reports n 0 and
                    // inserts nothing, where MongoDB inserts a document when upsert is true.
                    foreach (BsonDocument u in cmd["updates"].AsBsonArray)
                        foreach (var doc in coll.Docs.Where(x => Matches(x, u["q"].AsBsonDocument)).Take(u.GetValue("multi", false).ToBoolean() ? int.MaxValue : 1).ToList())
                        {
                            n++;
                            var old = doc.DeepClone();
                            foreach (var op in u["u"].AsBsonDocument)
                            {
                                if (op.Name != "$set" && op.Name != "$inc") throw new NotSupportedException("update operator " + op.Name + " is not supported");
                                foreach (var set in op.Value.AsBsonDocument)
                                    doc[set.Name] = op.Name == "$set" ? set.Value : doc.GetValue(set.Name, 0).ToInt64() + set.Value.ToInt64();
                            }
                            if (!doc.Equals(old)) modified++;
                        }
                    return new BsonDocument { { "n", n }, { "nModified", modified } };
                case "delete":
                    int deleted = 0;
                    foreach (BsonDocument d in cmd["deletes"].AsBsonArray)
                        foreach (var doc in coll.Docs.Where(x => Matches(x, d["q"].AsBsonDocument)).Take(d.GetValue("limit", 0).ToInt32() == 1 ? 1 : int.MaxValue).ToList())
                        {
                            coll.Docs.Remove(doc);
                            deleted++;
                        }
                    return new BsonDocument("n", deleted);
            }
            throw new NotSupportedException("no such command: '" + name + "'");
        }

        private Dictionary<string, Collection> Db(string db)
        {
            if (!_dbs.TryGetValue(db, out var d)) _dbs[db] = d = new Dictionary<string, Collection>();
            return d;
        }

        private Collection Coll(string db, string name)
        {
            if (!Db(db).TryGetValue(name, out var c)) Db(db)[name] = c = new Collection();
            return c;
        }

        private static BsonDocument Cursor(string db, string coll, IEnumerable<BsonDocument> docs) =>
            new BsonDocument("cursor", new BsonDocument { { "firstBatch", new BsonArray(docs.Select(x => x.DeepClone())) }, { "id", 0L }, { "ns", db + "." + coll } });

        private static IEnumerable<BsonDocument> Aggregate(IEnumerable<BsonDocument> docs, BsonArray pipeline)
        {
            foreach (BsonDocument stage in pipeline)
            {
                var op = stage.GetElement(0);
                docs = op.Name switch
                {
                    "$match" => docs.Where(x => Matches(x, op.Value.AsBsonDocument)).ToList(),
                    "$skip" => docs.Skip(op.Value.ToInt32()).ToList(),
                    "$limit" => docs.Take(op.Value.ToInt32()).ToList(),
                    "$group" => Group(docs.ToList(), op.Value.AsBsonDocument),
                    _ => throw new NotSupportedException("aggregation stage " + op.Name + " is not supported"),
                };
            }
            return docs;
        }

        // $group of all documents under one _id, each other field a {$sum: number}.
        private static List<BsonDocument> Group(List<BsonDocument> docs, BsonDocument spec)
        {
            if (docs.Count == 0) return docs;
            // All documents form one group whose _id is the spec's _id taken as written, not
            // evaluated, and each $sum must be a constant, counted once per document; MongoDB
            // forms a group per distinct evaluated _id and also sums field paths such as "$qty",
            // which here end in a CommandNotFound error.
            var ret = new BsonDocument("_id", spec["_id"]);
            foreach (var f in spec.Skip(1))
            {
                var sum = f.Value.AsBsonDocument.GetValue("$sum", BsonNull.Value);
                if (!sum.IsNumeric) throw new NotSupportedException("$group accumulator " + f.Value + " is not supported");
                ret[f.Name] = docs.Count * sum.ToInt32();
            }
            return new List<BsonDocument> { ret };
        }

        public static bool Matches(BsonDocument doc, BsonDocument filter)
        {
            foreach (var e in filter)
            {
                if (e.Name == "$and" || e.Name == "$or")
                {
                    if (e.Name == "$and" ? !e.Value.AsBsonArray.All(x => Matches(doc, x.AsBsonDocument)) : !e.Value.AsBsonArray.Any(x => Matches(doc, x.AsBsonDocument))) return false;
                    continue;
                }
                if (e.Name.StartsWith("$") || e.Value is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith("$"))
                    throw new NotSupportedException("query operator in " + e + " is not supported");
                // Filter keys are looked up only as top-level names, so a dotted path never
                // reaches a nested field and an array field matches only an equal array, whereas
                // MongoDB follows dotted paths and matches arrays containing the value.
                var value = doc.GetValue(e.Name, null);
                if (e.Value is BsonRegularExpression re)
                {
                    if (value == null || !value.IsString || !re.ToRegex().IsMatch(value.AsString)) return false;
                }
                else if (e.Value.IsBsonNull)
                {
                    if (value != null && !value.IsBsonNull) return false;
                }
                else if (value == null || !Equal(value, e.Value)) return false;
            }
            return true;
        }

        private static bool Equal(BsonValue a, BsonValue b) =>
            a.IsNumeric && b.IsNumeric ? a.ToDecimal() == b.ToDecimal() : a.Equals(b);
    }
}
