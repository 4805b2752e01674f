using System;

namespace WorldBuilder.Core.Commands
{
    /// <summary>A keyboard shortcut (input binding paths of a main key and up to two modifiers) and voice command for a command type.</summary>
    public class CommandMapEntry
    {
        public Type CommandType { get; }
        public string NameLocalizationKey { get; }
        public string DescriptionLocalizationKey { get; }
        public string MainKey { get; }
        public string Modifier1 { get; }
        public string Modifier2 { get; }
        public string VoiceCommand { get; }

        /// <summary>
        /// The properties have getters only, so an entry never changes after construction; a
        /// different binding needs a new entry.
        /// </summary>
        public CommandMapEntry(Type commandType, string nameLocalizationKey, string descriptionLocalizationKey, string mainKey, string modifier1, string modifier2, string voiceCommand)
        {
            CommandType = commandType;
            NameLocalizationKey = nameLocalizationKey;
            DescriptionLocalizationKey = descriptionLocalizationKey;
            MainKey = mainKey;
            Modifier1 = modifier1;
            Modifier2 = modifier2;
            VoiceCommand = voiceCommand;
        }
    }
}
