/*
 * Stores a HostScreen in a SidRepository under its screen ID. It reuses the record found for that
 * ID or creates an empty one, syncs the record's ID, and stores both parts of the serialized
 * screen.
 */
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;

namespace ixrinia.ApplicationContext
{
    public static class HostScreenExtensions
    {
        public static void Save(this HostScreen hostScreen, SidRepository repository, int position = 0)
        {
            var sid = (ScreenID)hostScreen.ScreenID;
            var screenRecord = repository.FindByScreenID(sid) ?? repository.CreateEmpty(sid);
            if (screenRecord.ScreenID != hostScreen.ScreenID)
            {
                screenRecord.ScreenID.CopyFrom((ScreenID)hostScreen.ScreenID);
            }

            var serialized = hostScreen.Serialize();
            screenRecord.HostScreenData = serialized.Item1;
            screenRecord.ScreenBuffer = serialized.Item2;

            // An out-of-range position, such as -1 or a value equal to the ID count, passes null
            // and leaves placement to AddOrUpdate.
            repository.AddOrUpdate(screenRecord, position < 0 || position >= repository.ScreenIDs.Count ? null : position);
        }
    }
}
