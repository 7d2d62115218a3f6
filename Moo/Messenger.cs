namespace Moo
{
    /// <summary>
    /// Receives clicks: which button, and the messenger that sent it (null when that is not one).
    /// </summary>
    public interface Messenger
    {
        void ButtonClicked(int button, Messenger clicker);
    }
}
