/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace PassKeeper.Gui {
    public delegate void TimeOutDelegate();
}
