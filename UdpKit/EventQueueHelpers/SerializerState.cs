/*
 * Holds static serializer setup state shared with SerializationSurrogateBuilder.
 */
namespace EventQueueHelpers
{
    internal static class SerializerState
    {
        internal static bool Initialized = false;

        internal static int Revision;
    }
}
