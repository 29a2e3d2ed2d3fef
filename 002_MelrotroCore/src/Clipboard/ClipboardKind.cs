/*
 * Names three kinds of clipboard content: Text, Image and FileRef.
 */
namespace Melrotro.Core.Clipboard;

public enum ClipboardKind { Text, Image, FileRef }
