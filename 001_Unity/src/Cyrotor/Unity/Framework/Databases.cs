/*
 * Holds one database per element type in a static registry shared process-wide, with a revision
 * counter that Commit advances and the rollback methods use as a target. Databases enter the
 * registry either empty through GetDatabase with its creation flag or filled through a
 * LoadDatabase overload, which registers a new database only after its load succeeds. ComputeHash
 * folds the per-database hashes into one digest with the settable HashAlgorithm. RollbackTo asks
 * every database to return to an earlier revision before moving the counter back.
 */
namespace Cyrotor.Unity.Framework
{
    using Cyrotor;
    using Cyrotor.Xml.Serialization;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using UnityEngine;

    public class Databases
    {
        /// <summary>
        /// Starts at 0; only Commit raises it and only RollbackTo lowers or resets it.
        /// </summary>
        public static int CurrentRevision
        {
            get;
            private set;
        }

        /// <summary>
        /// While null, ComputeHash returns an empty array instead of a digest.
        /// </summary>
        public static HashAlgorithm HashAlgorithm
        {
            get;
            set;
        }

        /// <summary>
        /// Keyed by element type; each value is the Database&lt;T&gt; for that key, stored as
        /// object so different element types fit one dictionary.
        /// </summary>
        private static Dictionary<System.Type, object> databases = new Dictionary<System.Type, object>();

        static Databases()
        {
            CurrentRevision = 0;
        }

        /// <summary>
        /// Only the counter moves here; no database is called, so the committed revision is just
        /// this number.
        /// </summary>
        public static void Commit()
        {
            Databases.CurrentRevision += 1;
        }

        public static byte[] ComputeHash()
        {
            // if we have no databases to compute hash from or no HashAlgorithm, return an empty hash
            if (Databases.databases == null || Databases.databases.Count == 0)
            {
                return new byte[0];
            }

            if (Databases.HashAlgorithm == null)
            {
                return new byte[0];
            }

            // Each database's hash is written back to back into one stream and the combined bytes
            // are hashed once, so the result depends on dictionary enumeration order and on every
            // database's own hash.
            using (MemoryStream stream = new MemoryStream())
            {
                foreach (KeyValuePair<System.Type, object> database in Databases.databases)
                {
                    System.Type openType = typeof(Database<>);
                    System.Type closedType = openType.MakeGenericType(database.Key);

                    try
                    {
                        // Any exception from the conversion or from a database's hash is
                        // swallowed, and that database then adds no bytes to the stream.
                        IDatabaseControl databaseControl = Convert.ChangeType(database.Value, closedType) as IDatabaseControl;
                        if (databaseControl != null)
                        {
                            byte[] hash = databaseControl.ComputeHash();
                            stream.Write(hash, 0, hash.Length);
                        }
                    }
                    catch
                    { }
                }

                // reset the stream head position
                stream.Seek(0, SeekOrigin.Begin);

                // compute the overall hash using our stream.
                return Databases.HashAlgorithm.ComputeHash(stream);
            }
        }

        /// <summary>
        /// Returns null when no database is registered for the type; otherwise a lazy Cast whose
        /// element conversion happens during enumeration.
        /// </summary>
        public static IEnumerable<IDatatableElement> GetDatabaseOfTypeAsEnumerable(System.Type typeOfDatatableElement)
        {
            object database = null;
            if (Databases.databases.TryGetValue(typeOfDatatableElement, out database))
            {
                IEnumerable enumerable = database as IEnumerable;
                return enumerable.Cast<IDatatableElement>();
            }
            return null;
        }

        /// <summary>
        /// With the flag false an unknown type gives null; with it true an empty Database&lt;T&gt;
        /// is created and registered, so later calls return that same instance.
        /// </summary>
        public static IDatabase<T> GetDatabase<T>(bool instantiateNewDatabaseUponFailure = false) where T : IDatatableElement
        {
            object database = null;
            if (Databases.databases.TryGetValue(typeof(T), out database))
            {
                return database as IDatabase<T>;
            }
            else if (instantiateNewDatabaseUponFailure)
            {
                database = new Database<T>();
                Databases.databases.Add(typeof(T), database);
                return database as IDatabase<T>;
            }

            return null;
        }

        /// <summary>
        /// For a new type the database enters the registry only if LoadFile returns true; for a
        /// known type the file is loaded into the registered instance. Failure returns false, and
        /// exceptions are logged as warnings instead of propagating.
        /// </summary>
        public static bool LoadDatabase<T>(string path, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null) where T : IDatatableElement
        {
            Database<T> database = null;
            try
            {
                object temp = null;
                if (!Databases.databases.TryGetValue(typeof(T), out temp))
                {
                    database = new Database<T>();
                    if (database.LoadFile(path, overrides, extraTypes))
                    {
                        Databases.databases.Add(typeof(T), database);
                        return true;
                    }
                }
                else
                {
                    database = temp as Database<T>;
                    if (database.LoadFile(path, overrides, extraTypes))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception exception)
            {
                Diagnostics.LogWarning("Exception caught while loading file '{0}' in database of type '{1}'. Exception: {2}", new object[] { path, typeof(T).ToString(), exception.ToString() });
            }

            return false;
        }

        /// <summary>
        /// Same flow as the path overload, reading from a Unity TextAsset; the asset's name is what
        /// the warning reports.
        /// </summary>
        public static bool LoadDatabase<T>(TextAsset textAsset, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null) where T : IDatatableElement
        {
            Database<T> database = null;
            try
            {
                object temp = null;
                if (!Databases.databases.TryGetValue(typeof(T), out temp))
                {
                    database = new Database<T>();
                    if (database.LoadFile(textAsset, overrides, extraTypes))
                    {
                        Databases.databases.Add(typeof(T), database);
                        return true;
                    }
                }
                else
                {
                    database = temp as Database<T>;
                    if (database.LoadFile(textAsset, overrides, extraTypes))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception exception)
            {
                Diagnostics.LogWarning("Exception caught while loading file '{0}' in database of type '{1}'. Exception: {2}", new object[] { textAsset.name, typeof(T).ToString(), exception.ToString() });
            }

            return false;
        }

        /// <summary>
        /// For callers holding only a System.Type: the database is built by closing
        /// Database&lt;&gt; over the type through reflection and is driven through
        /// IDatabaseControl.
        /// </summary>
        public static bool LoadDatabase(System.Type type, string path, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null)
        {
            IDatabaseControl databaseControl = null;
            try
            {
                object temp = null;
                if (!Databases.databases.TryGetValue(type, out temp))
                {
                    System.Type openType = typeof(Database<>);
                    System.Type closedType = openType.MakeGenericType(type);

                    object instance = Activator.CreateInstance(closedType);
                    databaseControl = instance as IDatabaseControl;

                    if (databaseControl.LoadFile(path, overrides, extraTypes))
                    {
                        Databases.databases.Add(type, databaseControl);
                        return true;
                    }
                }
                else
                {
                    databaseControl = temp as IDatabaseControl;
                    if (databaseControl.LoadFile(path, overrides, extraTypes))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception exception)
            {
                Diagnostics.LogWarning("Exception caught while loading file '{0}' in database of type '{1}'. Exception: {2}", new object[] { path, type.ToString(), exception.ToString() });
            }

            return false;
        }

        /// <summary>
        /// Sends every database back to CurrentRevision, the last committed number, without
        /// changing the counter.
        /// </summary>
        public static void Rollback()
        {
            foreach (KeyValuePair<System.Type, object> database in Databases.databases)
            {
                IDatabaseControl databaseControl = database.Value as IDatabaseControl;
                if (databaseControl != null)
                {
                    databaseControl.RollbackTo(Databases.CurrentRevision);
                }
            }

            return;
        }

        public static void RollbackTo(int revision)
        {
            // A revision above the counter is ignored entirely. With CurrentRevision 3,
            // RollbackTo(5) does nothing, while RollbackTo(1) rolls every database back and sets
            // the counter to 1.
            if (revision <= Databases.CurrentRevision)
            {
                foreach (KeyValuePair<System.Type, object> database in Databases.databases)
                {
                    IDatabaseControl databaseControl = database.Value as IDatabaseControl;
                    if (databaseControl != null)
                    {
                        databaseControl.RollbackTo(revision);
                    }
                }

                Databases.CurrentRevision = revision;
            }
        }
    }
}
