/*
 * Holds the tokens and paired core id in memory behind one lock, so reads never touch the disk,
 * and each save rewrites the whole file with the full state. The constructor reloads that file, so
 * a later instance built with the same extension id starts from where the last one left off.
 */
using System.IO;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Api
{
    /// <summary>
    /// Keeps the tokens and the paired core id in a file named after the extension id, in the
    /// program's working folder, so that they outlive a restart. Every change is written at once.
    /// </summary>
    public class CrestronExtensionState : IExtensionState
    {
        readonly object _lock = new object();
        readonly string _path;
        readonly JDictionary _tokens = new JDictionary();
        string _paired_core_id;

        public CrestronExtensionState(string extension_id)
        {
            _path = extension_id + ".state.json";
            if (File.Exists(_path))
            {
                // A file that is not JSON, or that lacks a "tokens" object, throws JSONException
                // here, so construction fails. A missing or null paired_core_id leaves the field
                // null.
                var saved = JSON.JsonDecode(File.ReadAllText(_path));
                _tokens = saved.GetJDictionary("tokens");
                _paired_core_id = saved.GetOptString("paired_core_id");
            }
        }

        public bool TryGetToken(string unique_id, out string token)
        {
            lock (_lock)
            {
                object value;
                // A key stored with a null value reads as absent. A non-string value would make
                // the cast throw InvalidCastException.
                token = _tokens.TryGetValue(unique_id, out value) ? (string)value : null;
                return token != null;
            }
        }

        public void SaveToken(string unique_id, string token)
        {
            lock (_lock)
            {
                _tokens[unique_id] = token;
                Save();
            }
        }

        public bool TryGetPairedCoreId(out string paired_core_id)
        {
            lock (_lock)
            {
                paired_core_id = _paired_core_id;
                // Null means no core has been paired yet.
                return paired_core_id != null;
            }
        }

        public void SavePairedCoreId(string paired_core_id)
        {
            lock (_lock)
            {
                _paired_core_id = paired_core_id;
                Save();
            }
        }

        void Save()
        {
            // Both savers call this while holding _lock, so two writes never interleave. The
            // paired core id is written as JSON null until it is set.
            File.WriteAllText(_path, JSON.JsonEncode(new JDictionary { { "tokens", _tokens }, { "paired_core_id", _paired_core_id } }));
        }

        public void Dispose()
        {
        }
    }
}
