/*
 * Declares a parameterless callback type that returns nothing.
 */
namespace AlveLix
{
    public delegate void DelegateBeforeThread();
}
