/*
 * Declares a callback type that takes one object argument and returns nothing.
 */
namespace AlveLix
{
    public delegate void DelegateProcessThreadWithParameter(object parameter);
}
