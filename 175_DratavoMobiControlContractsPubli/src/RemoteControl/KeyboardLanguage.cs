/*
 * Keyboard languages numbered by position from Danish = 0, bracketed by two sentinel members.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.RemoteControl
{
    public enum KeyboardLanguage
    {
        /// <summary>
        /// MinimalLanguage (-1) sits below Danish and MaximalLanguage (14) above
        /// SpanishLatinAmerican (13), so the named languages lie strictly between the two.
        /// </summary>
        MinimalLanguage = -1,
        Danish = 0,
        Dutch,
        English,
        EnglishUnitedKingdom,
        Finland,
        French,
        German,
        Switzerland,
        Italian,
        Norwegian,
        Brazil,
        Sweden,
        SpanishInternational,
        SpanishLatinAmerican,
        MaximalLanguage
    }
}
