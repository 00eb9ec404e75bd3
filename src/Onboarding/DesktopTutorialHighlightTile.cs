/*
 * Marks a board tile position during the desktop tutorial with a spinning, pulsing highlight,
 * optionally with a line and an exclamation holder above it. Awake caches the children,
 * HighlightTileShow places and activates the object, and Update animates it every frame while it
 * stays active.
 */
using UnityEngine;

namespace Onboarding
{
    public class DesktopTutorialHighlightTile : MonoBehaviour
    {
        LineRenderer line;
        GameObject tileHighlight;
        float tileHighlightBobCount;
        GameObject exclamation;

        void Awake()
        {
            gameObject.SetActive( false );
            tileHighlight = Fidelity.UnityMisc.Find.ChildByName( this, "Canvas/TileHighlight" );
            line = Fidelity.UnityMisc.Find.ComponentOnChild<LineRenderer>( this, "Line" );
            exclamation = Fidelity.UnityMisc.Find.ChildByName( this, "Canvas/ExclamationHolder" );
            gameObject.SetActive( false );
        }
        
        public void HighlightTileShow( Vector3 tilePos, bool showLine, float lineY = 0 )
        {
            gameObject.SetActive( true );
            transform.position = tilePos;
            line.gameObject.SetActive( showLine );
            exclamation.SetActive( showLine );
            // Sets only the line's second point, at local height lineY above the tile.
            line.SetPosition( 1, new Vector3( 0, lineY, 0 ) );
            // Resets the pulse scale, but the next Update overwrites it from the running bob
            // counter.
            tileHighlight.transform.localScale = Vector3.one;
        }

        public void HighlightTileHide()
        {
            gameObject.SetActive( false );
        }

        void Update()
        {
            // Spins one degree per frame, so the speed depends on frame rate.
            tileHighlight.transform.Rotate( Vector3.up, 1f );
            tileHighlightBobCount += 0.04f;
            // The scale swings between 0.8 and 1.2, completing one cycle about every 157 frames
            // (2π / 0.04).
            var bobScale = 1 + Mathf.Sin( tileHighlightBobCount ) * 0.2f;
            tileHighlight.transform.localScale = new Vector3( bobScale, bobScale, bobScale );
        }
    }    
}
