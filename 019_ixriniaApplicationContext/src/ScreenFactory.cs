/*
 * Builds Screen objects for run time and for design mode. Every public overload ends in Build,
 * which takes a freshly made screen (empty from one injected factory, or wrapping host data from
 * the other), sets its mode flags, runs recognition and then the fixed control, focus and layout
 * steps. The overloads differ only in which factory they use, whether a ScreenID is given, the
 * recognition flags and the options passed. A screen that fails anywhere in Build is disposed
 * before the exception leaves, so a caller gets either a finished screen or an exception.
 */
using System;
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Makes <see cref="Screen"/> objects: from a host screen (recognised against the repository's
    /// forms), from a saved form (by its ScreenID), or empty (a new, master or dummy form); the
    /// Design* forms make them in design mode. <see cref="ScreenFactory"/> is the implementation.
    /// </summary>
    public interface IScreenFactory
    {
        Screen CreateScreen();
        Screen CreateScreen(CreateScreenOptions options);
        Screen CreateScreen(HostScreenData hostScreenData);
        Screen CreateScreen(HostScreenData hostScreenData, RecognitionFlags flags);
        Screen CreateScreen(HostScreenData hostScreenData, ScreenID screenID, PropertyTypeErrorCallbackDelegate callback = null);
        Screen CreateScreen(ScreenID screenID);
        Screen CreateScreen(ScreenID screenID, CreateScreenOptions options);
        Screen CreateScreen(ScreenID screenID, PropertyTypeErrorCallbackDelegate callback);
        Screen CreateMasterScreen(CreateScreenOptions options);
        Screen CreateDummyScreen();

        Screen DesignScreen();
        Screen DesignScreen(ScreenID screenID);
        Screen DesignScreen(HostScreenData hostScreenData, ScreenID screenID);
        Screen DesignScreen(HostScreenData hostScreenData, RecognitionFlags flags);
        Screen DesignMasterScreen();
    }

    /// <summary>
    /// Builds screens through the two constructors of <see cref="Screen"/> (empty, or around host
    /// screen data) and then runs the steps a screen goes through: recognition, making the
    /// controls, focus and layout. At run time a host screen is searched for among the saved
    /// forms; in design mode only the form asked for is applied.
    /// </summary>
    public class ScreenFactory : IScreenFactory
    {
        private readonly Func<Screen> m_CreateScreen;
        private readonly Func<HostScreenData, Screen> m_CreateHostScreen;

        /// <summary>
        /// Both factories are checked here, so a missing one fails when the factory is constructed
        /// rather than at the first screen request.
        /// </summary>
        public ScreenFactory(Func<Screen> createScreen, Func<HostScreenData, Screen> createHostScreen)
        {
            m_CreateScreen = createScreen ?? throw new ArgumentNullException(nameof(createScreen));
            m_CreateHostScreen = createHostScreen ?? throw new ArgumentNullException(nameof(createHostScreen));
        }

        #region Run time

        public Screen CreateScreen() => CreateScreen(default(CreateScreenOptions));

        public Screen CreateScreen(CreateScreenOptions options)
        {
            return Build(m_CreateScreen(), null, RecognitionFlags.None, options);
        }

        public Screen CreateScreen(HostScreenData hostScreenData) => CreateScreen(hostScreenData, RecognitionFlags.None);

        public Screen CreateScreen(HostScreenData hostScreenData, RecognitionFlags flags)
        {
            // Without a ScreenID the host screen must be matched against the saved forms, so
            // SearchForScreenID is added to whatever the caller passed; for example, None becomes
            // just SearchForScreenID, with no SpecificScreenID.
            return Build(m_CreateHostScreen(hostScreenData), null, flags | RecognitionFlags.SearchForScreenID, default(CreateScreenOptions));
        }

        public Screen CreateScreen(HostScreenData hostScreenData, ScreenID screenID, PropertyTypeErrorCallbackDelegate callback = null)
        {
            // The callback is the only option set here; design mode, dummy, layout and the rest
            // stay at their defaults.
            return Build(m_CreateHostScreen(hostScreenData), screenID, RecognitionFlags.None,
                new CreateScreenOptions { PropertyExceptionCallback = callback });
        }

        public Screen CreateScreen(ScreenID screenID) => CreateScreen(screenID, default(CreateScreenOptions));

        public Screen CreateScreen(ScreenID screenID, CreateScreenOptions options)
        {
            return Build(m_CreateScreen(), screenID, RecognitionFlags.None, options);
        }

        public Screen CreateScreen(ScreenID screenID, PropertyTypeErrorCallbackDelegate callback)
        {
            return CreateScreen(screenID, new CreateScreenOptions { PropertyExceptionCallback = callback });
        }

        public Screen CreateMasterScreen(CreateScreenOptions options)
        {
            var screen = m_CreateScreen();
            // MasterForm is set before Build, so recognition and control making already run on a
            // master form.
            screen.MasterForm = true;
            return Build(screen, null, RecognitionFlags.None, options);
        }

        public Screen CreateDummyScreen()
        {
            return CreateScreen(new CreateScreenOptions { IsDummy = true });
        }

        #endregion

        #region Design time

        public Screen DesignScreen() => CreateScreen(Design);

        public Screen DesignScreen(ScreenID screenID) => CreateScreen(screenID, Design);

        public Screen DesignScreen(HostScreenData hostScreenData, ScreenID screenID)
        {
            return Build(m_CreateHostScreen(hostScreenData), screenID, RecognitionFlags.None, Design);
        }

        public Screen DesignScreen(HostScreenData hostScreenData, RecognitionFlags flags)
        {
            // Unlike the run-time overload, the caller's flags are passed on unchanged, with no
            // SearchForScreenID added.
            return Build(m_CreateHostScreen(hostScreenData), null, flags, Design);
        }

        public Screen DesignMasterScreen() => CreateMasterScreen(Design);

        /// <summary>
        /// A new options value is built on each use, with only IsDesignMode set.
        /// </summary>
        private static CreateScreenOptions Design => new CreateScreenOptions { IsDesignMode = true };

        #endregion

        /// <summary>
        /// A given ScreenID is applied as that specific form; a failed build disposes the screen.
        /// </summary>
        private static Screen Build(Screen screen, ScreenID screenID, RecognitionFlags flags, CreateScreenOptions options)
        {
            try
            {
                // The mode flags are set before recognition, so recognition and every later step
                // see them.
                screen.IsDesignMode = options.IsDesignMode;
                screen.IsDummy = options.IsDummy;
                screen.IsDataBindingEnabled = options.IsDataBindingEnabled;

                if (screenID != null)
                {
                    screen.ScreenID = screenID;
                    // A given ScreenID means both searching and keeping to that one form, and the
                    // caller's flags are kept alongside; for example, None becomes
                    // SearchForScreenID | SpecificScreenID.
                    flags |= RecognitionFlags.SearchForScreenID | RecognitionFlags.SpecificScreenID;
                }

                screen.Recognise(flags, options.PropertyExceptionCallback);

                // Layout and Tag are applied after recognition and only when given, so an unset
                // option leaves whatever the screen already holds.
                if (options.Layout.HasValue)
                    screen.Layout = options.Layout.Value;
                if (options.Tag != null)
                    screen.Tag = options.Tag;

                // These steps run only after recognition has settled the form: controls are made
                // in three stages, then focus is set, and the layout is applied last.
                screen.PreMakeControls();
                screen.MakeControls();
                screen.PostMakeControls();
                screen.SetFocusOnControl();
                screen.ApplyLayout();

                // IsLoaded is only ever set to true here; a false option leaves the screen's own
                // value as it is.
                if (options.IsLoaded)
                    screen.IsLoaded = true;

                return screen;
            }
            catch
            {
                // The screen was made for this call and is never returned on failure, so it is
                // disposed here; the bare throw rethrows the original exception with its stack
                // trace.
                screen.Dispose();
                throw;
            }
        }
    }
}
