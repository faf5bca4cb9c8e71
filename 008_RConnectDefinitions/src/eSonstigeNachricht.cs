/*
 * Abstract eNachricht kind that holds only a free Betreff and Text, plus Clone.
 */
namespace RConnect.Definitions
{
    public abstract class eSonstigeNachricht : eNachricht
    {
        public abstract string Betreff { get; set; }
        public abstract string Text { get; set; }

        public abstract eNachricht Clone();
    }
}
