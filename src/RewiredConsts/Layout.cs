/*
 * Rewired layout IDs per controller type. Custom controllers, joysticks, keyboard and mouse each
 * have only a Default layout, numbered 0.
 */
namespace RewiredConsts {
    public static class Layout
    {
        public static class CustomController
        {
            public const int Default = 0;
        }

        public static class Joystick
        {
            public const int Default = 0;
        }

        public static class Keyboard
        {
            public const int Default = 0;
        }

        public static class Mouse
        {
            public const int Default = 0;
        }
    }
}
