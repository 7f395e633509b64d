/*
 * Holds a tent's id, owner and level on a piece object, filled from the piece's network data in
 * Awake when TentState can read it and otherwise left at the defaults. FindFor returns the first
 * such component found among a record's pieces.
 */
using UnityEngine;

namespace WanderersShelter.Systems;

/// <summary>
/// Component on one tent piece carrying the tent's id, owner and level,
/// read from the piece's ZDO when it wakes.
/// </summary>
internal class TentRoot : MonoBehaviour
{
    public string TentId = "";
    public long OwnerId;
    public int TentLevel = TentState.DefaultLevel;

    private void Awake()
    {
        if (TentState.TryRead(GetComponent<ZNetView>(), out var id, out long owner, out int level))
        {
            TentId = id;
            OwnerId = owner;
            TentLevel = level;
        }
    }

    /// <summary>Any live TentRoot among the record's pieces (authoritative metadata source).</summary>
    internal static TentRoot FindFor(TentRecord record)
    {
        if (record == null) return null;
        foreach (var p in record.Pieces)
        {
            if (p == null) continue;
            var r = p.GetComponent<TentRoot>();
            if (r != null) return r;
        }
        return null;
    }
}
