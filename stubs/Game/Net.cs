// Stand-in for the game's network layer (ZDO, ZNetView, ZNetScene, ZNet, ZRoutedRpc, ZPackage):
// one machine, no sockets. A ZDO keeps the values set on it, a network object registers its ZDO
// with the scene when it wakes and leaves it when destroyed, and a package is real bytes.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZDO
{
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
    private long _owner;
    public ZDO(long owner) { _owner = owner; }

    public long GetOwner() => _owner;
    public void SetOwner(long owner) => _owner = owner;
    public void Set(string key, string value) => _values[key] = value;
    public void Set(string key, int value) => _values[key] = value;
    public void Set(string key, long value) => _values[key] = value;
    public void Set(string key, float value) => _values[key] = value;
    public string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    public int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
    public float GetFloat(string key, float defaultValue = 0f) => _values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
    public override string ToString() => "ZDO(owner " + _owner + ")";
}

public static class ZDOVars
{
    /// <summary>
    /// Kept here as the plain key string, and ZDO looks values up by that string; in the game,
    /// ZDOVars holds the stable hash code of the name, and ZDO values are keyed by that int.
    /// </summary>
    public static readonly string s_fuel = "fuel";
}

public class ZNetView : MonoBehaviour
{
    public bool m_persistent;
    private ZDO _zdo;

    private void Awake()
    {
        if (ZNetScene.instance == null) return;
        _zdo = new ZDO(ZRoutedRpc.instance != null ? ZRoutedRpc.instance.m_id : 0L);
        ZNetScene.instance.m_instances[_zdo] = this;
    }

    private void OnDestroy()
    {
        if (_zdo != null && ZNetScene.instance != null) ZNetScene.instance.m_instances.Remove(_zdo);
        _zdo = null;
    }

    public ZDO GetZDO() => _zdo;
    public bool IsValid() => _zdo != null;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene s_instance;
    public static ZNetScene instance => s_instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    private void Awake() { s_instance = this; }
    private void OnDestroy() { if (s_instance == this) s_instance = null; }

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p != null && p.name == name);

    /// <summary>Removes a network object from the world: its ZDO goes with it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(GameObject go) => Object.Destroy(go);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance { get; private set; }
    public bool m_isServer = true;
    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }
    public bool IsServer() => m_isServer;
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance { get; set; }
    /// <summary>This peer's id; on the server it equals the server's peer id.</summary>
    public long m_id;
    public long m_serverPeerID;
    public ZRoutedRpc(long id, long serverPeerId) { m_id = id; m_serverPeerID = serverPeerId; }
    public long GetServerPeerID() => m_serverPeerID;
}

public class ZPackage
{
    private readonly MemoryStream _stream;
    private readonly BinaryWriter _writer;
    private readonly BinaryReader _reader;

    public ZPackage() : this(new byte[0]) { }
    public ZPackage(byte[] data)
    {
        _stream = new MemoryStream();
        _stream.Write(data, 0, data.Length);
        _stream.Position = 0;
        _writer = new BinaryWriter(_stream);
        _reader = new BinaryReader(_stream);
    }

    public byte[] GetArray() => _stream.ToArray();
    public void Write(string v) { _stream.Seek(0, SeekOrigin.End); _writer.Write(v ?? ""); }
    public void Write(bool v) { _stream.Seek(0, SeekOrigin.End); _writer.Write(v); }
    public void Write(int v) { _stream.Seek(0, SeekOrigin.End); _writer.Write(v); }
    public void Write(long v) { _stream.Seek(0, SeekOrigin.End); _writer.Write(v); }
    public void Write(float v) { _stream.Seek(0, SeekOrigin.End); _writer.Write(v); }
    public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }

    private long _readPos;
    private T Read<T>(System.Func<BinaryReader, T> read)
    {
        _stream.Position = _readPos;
        T v = read(_reader);
        _readPos = _stream.Position;
        return v;
    }

    public string ReadString() => Read(r => r.ReadString());
    public bool ReadBool() => Read(r => r.ReadBoolean());
    public int ReadInt() => Read(r => r.ReadInt32());
    public long ReadLong() => Read(r => r.ReadInt64());
    public float ReadSingle() => Read(r => r.ReadSingle());
    public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
}
