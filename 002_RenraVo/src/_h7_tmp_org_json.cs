// TEMPORARY (H7): stand-in namespace of the org.json plug-in until stubs/Plugins/Placeholders.cs has it.
namespace org.json { internal static class __NamespacePlaceholder { } }
