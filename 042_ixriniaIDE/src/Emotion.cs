/*
 * Four ordered mood values, with NotSet as the default zero value.
 */
namespace ixrinia.IDE
{
    public enum Emotion
    {
        NotSet,
        Sad,
        Meh,
        Happy
    }
}
