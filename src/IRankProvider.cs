/*
 * Exposes the rank data as a list.
 */
using System.Collections.Generic;

public interface IRankProvider
{
    List<RankData> Rank { get; }
}
