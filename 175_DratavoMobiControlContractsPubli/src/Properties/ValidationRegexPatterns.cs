namespace Dratavo.MobiControl.Contracts.PublicApi.Properties
{
    public static class ValidationRegexPatterns
    {
        // Must not contain the following characters - /\?<>*%"|${};,[]
        public const string ModelNameValidCharacterPattern = @"^[^<>{};%*$,\[\]\\\|\?""\/]+$";

        // Email address must be in correct format
        public const string ModelEmailAddressCorrectFormatPattern = @"^[\w._%+-]+@[\w.-]+\.[A-Za-z]{2,}$";

        // Contact phone number must be between 2 - 20 digits in length or empty
        public const string ModelPhoneNumberOnlyDigitsOrEmptyPattern = @"^$|^\d{2,20}$";
    }
}
