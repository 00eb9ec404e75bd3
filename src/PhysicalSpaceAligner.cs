using System.Collections.Generic;

/// <summary>
/// Aligns the shared physical room with the virtual one through RG anchors.
/// </summary>
public interface PhysicalSpaceAligner
{
    // Enable or disable visual planes for debugging when aligning physical spaces
    void SetPlanesVisible(bool visibility);

    List<RGAnchor> GetRGAnchorsList();

    /// <summary>
    /// Check this before reading GetRGAnchorsList, which may be empty until the anchors exist.
    /// </summary>
    bool GetRGAnchorsCreated();

    bool IsInOriginalRoom();
}
