public static class InputUtil
{
    // True while a full-screen overlay (the loading screen) takes the input.
    public static bool isOnUI;
}
