/*
 * Holds one multi-line text banner as a compile-time constant; the verbatim string keeps its
 * backslashes and line breaks exactly as written.
 */
namespace PRIDARA.Service;

public static class AsciiArt
{
    public const string DRATAVO_DORRIRO_AGENT = 
@" ___  ___ _____ ___  __  _____ _      _   _      _                _   
/ __|/ _ \_   _|_ _| \ \/ / __(_)__ _| |_| |_   /_\  __ _ ___ _ _| |_ 
\__ \ (_) || |  | |   >  <\__ \ / _` | ' \  _| / _ \/ _` / -_) ' \  _|
|___/\___/ |_| |___| /_/\_\___/_\__, |_||_\__/ _/ \_\__, \___|_||_\__|
                               |___/               |___/             ";
}
