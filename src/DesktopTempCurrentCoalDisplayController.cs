/// <summary>
/// Cycles a DesktopTutorialCurrentGoalDisplay through fixed headline and body strings so that its
/// layout can be exercised. Awake shuffles both arrays and shows the first entry of each. After
/// that, Update runs a countdown of about one second, and each time it expires it makes random
/// changes to the text, the headline, the button and image visibility and the visibility of the
/// whole GUI. The two index fields step through the shuffled arrays and trigger a reshuffle once
/// they pass the end. All random choices come from a single rng created in Awake.
/// </summary>
public class DesktopTempCurrentCoalDisplayController : UnityEngine.MonoBehaviour
{
    public Boardgame.NonVR.DesktopTutorialCurrentGoalDisplay view;
    private string[] tempHeadlines = { "CAMERA", "This is a headline, it's quite long", "TWO\nLINES" };
    private string[] tempStrings =
    {
            "Drag and drop your hero on a tile to move your hero.",
            "Short line",
            "This is a really long line, let's drag and drop yo, you can also double click but not here..."
        };

    /// <summary>
    /// Seconds left until the next random change. It is set back to 1 after every change, so
    /// changes happen about once per second.
    /// </summary>
    private float countdown = 1f;
    private int textIndex;
    private int headlineIndex;
    private Utils.IRnd rng;
    private bool isShowing;

    void Awake()
    {
        rng = Utils.Rnd.NetworkUnsafeRandom();
        rng.DeterministicShuffle(ref tempHeadlines);
        rng.DeterministicShuffle(ref tempStrings);

        view.SetText(tempStrings[0]);
        view.SetHeadline(tempHeadlines[0]);
        // Entry 0 of each array is already on screen, so both cursors start at 1.
        this.headlineIndex = 1;
        this.textIndex = 1;
    }

    public void Update()
    {
        countdown -= UnityEngine.Time.deltaTime;
        if (countdown <= 0)
        {
            // A cursor equal to Length means every entry has been shown, so the array is
            // reshuffled and the cursor restarts at 0 before it is used as an index. For example,
            // with three strings, textIndex 3 becomes 0.
            if (textIndex >= tempStrings.Length)
            {
                rng.DeterministicShuffle(ref tempStrings);
                textIndex = 0;
            }
            if (headlineIndex >= tempHeadlines.Length)
            {
                rng.DeterministicShuffle(ref tempHeadlines);
                headlineIndex = 0;
            }

            // Text and headline each change with a 30% chance per tick, and a cursor advances only
            // when its entry is actually shown.
            if (rng.Value < 0.3f)
            {
                view.SetText(tempStrings[textIndex++]);
            }

            if (rng.Value < 0.3f)
            {
                view.SetHeadline(tempHeadlines[headlineIndex++]);
            }
            view.ShowButton(rng.Value < 0.5f);
            view.ShowImage(rng.Value < 0.5f);

            // The chance of flipping visibility is 0.2 while shown and 0.9 while hidden, so the
            // GUI stays up most of the time and comes back quickly.
            var swap = isShowing ? 0.2f : 0.9f;

            if (rng.Value < swap)
            {
                isShowing = !isShowing;
                view.ShowGUI(isShowing);
            }

            countdown = 1;
        }
    }
}
