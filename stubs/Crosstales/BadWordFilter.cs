// Stand-in for the Crosstales bad-word filter package (Crosstales.BWF): the manager component the game instantiates.
using UnityEngine;

namespace Crosstales.BWF
{
    /// <summary>The filter's manager object; the game only creates it, the stand-in holds no word lists.</summary>
    public class BWFManager : MonoBehaviour
    {
    }
}
