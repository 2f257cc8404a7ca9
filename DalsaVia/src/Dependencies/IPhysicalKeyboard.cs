/*
 * Reports each physical key press as one PhysicalKey value through the KeyPressed event.
 */
namespace DalsaVia.Dependencies
{
    public delegate void PhysicalKeyPressedEventHandler(PhysicalKey key);

    public interface IPhysicalKeyboard
    {
        event PhysicalKeyPressedEventHandler KeyPressed;
    }
}
