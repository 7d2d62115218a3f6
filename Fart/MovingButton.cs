namespace Fart
{
    /// <summary>
    /// One entry of a chart: its time on the loop, the buttons it needs at once, and a note for
    /// each needed button. Notes is packed: the first needed button's note is Notes[0].
    /// </summary>
    public class MovingButton
    {
        public bool[] Requires = new bool[4];
        public int[] Notes = new int[4];
        public float Time;

        public MovingButton(bool[] requires)
        {
            Requires = requires;
        }

        public MovingButton(int button, int note)
        {
            Requires[button] = true;
            Notes[0] = note;
        }
    }
}
