/*
 * Exposes the cosmetics data as a list.
 */
using System.Collections.Generic;

public interface ICosmeticsProvider
{
    List<CosmeticsData> Cosmetics { get; }
}
