namespace IniParser.Model.Config
{
    public class DefaultIniParserConfig : BaseIniParserConfig
    {
        public DefaultIniParserConfig()
        {
            SectionStartChar = '[';
            SectionEndChar = ']';
            // Lines starting with this character are treated as comments; any other value changes
            // which lines the parser skips.
            CommentChar = 'ÿ';
            KeyValueAssigmentChar = '=';
            // Keys before the first section header are accepted rather than rejected.
            AllowKeysWithoutSection = true;
            AllowDuplicateKeys = false;
            AllowDuplicateSections = false;
            // Malformed input throws a ParsingException instead of being silently skipped.
            ThrowExceptionsOnError = true;
            SkipInvalidLines = false;
            SetNameToLower = false;
        }
    }
}
