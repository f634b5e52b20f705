/*
 * Copies the text of shown lines into a dialogue log entry and hands finished entries to the
 * current save's dialogue log. An entry always exists: one is made at construction, at dialogue
 * start and after each submit, named "Recent Conversation" with standard priority until a
 * recorder_label command renames it. OnLineRan skips lines with the nolog tag, lines shown while
 * recording is off, Information and Action style lines unless logging them is enabled, and lines
 * that are empty or exactly "..." after trimming spaces.
 */
namespace ObraNex.ENA4.UI.HUD.Dialogue {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Yarn.Unity;

    public partial class HUDDialogue {
        public class DialogueRecorder {
            private static readonly HashSet<string> IgnoredMessages = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
                "..."
            };
            
            private readonly HUDDialogue hudDialogue;
            private bool logInformationLines;
            private bool isRecording;
            [NotNull] private SaveDataDialogueLog.Entry entry;

            public DialogueRecorder(HUDDialogue hudDialogue) {
                this.hudDialogue = hudDialogue;
                CreateNewEntry();
            }

            public void OnDialogueStarted() {
                SetRecordingState(true);
                SetLogInformationLineState(false);
                CreateNewEntry();
            }
            
            public void OnLineRan(LocalizedLine line, string nodeName) {
                if (hudDialogue.GetLineOrNodeHasTag(HUDDialogue.TagRecorderIgnoreLine, line, nodeName)) return;
                if (!isRecording) return;

                DialogueStyle style = hudDialogue.dialogueVisuals.CurrentStyle;
                if (!logInformationLines && (style == DialogueStyle.Information || style == DialogueStyle.Action)) return;
                
                // Only spaces are trimmed, so a line of tabs or newlines still counts; the "..."
                // match ignores case.
                string text = line.Text.Text.Trim(' ');
                if(string.IsNullOrEmpty(text) || IgnoredMessages.Contains(text)) return;
                entry.RecordLine(text);
            }

            public void OnDialogueCompleted() => SubmitEntry();

            public void SubmitEntry() {
                // An empty entry is kept rather than submitted, together with any label already
                // set on it.
                if (entry == null || entry.LineCount == 0) return;
                
                SaveFile.CurrentSave.DialogueLog.AddEntry(entry);
                    
                CreateNewEntry();
            }

            /// <summary>
            /// A label applies to the current entry until it is submitted or replaced at the next
            /// dialogue start.
            /// </summary>
            public void LabelEntry(string entryName, SaveDataDialogueLog.Priority priority) {
                entry.SetName(entryName);
                entry.SetPriority(priority);
            }
            
            public void SetRecordingState(bool value) {
                isRecording = value;
            }

            public void SetLogInformationLineState(bool value) {
                logInformationLines = value;
            }

            public void ClearEntry() => entry.ClearAllLines();

            private void CreateNewEntry() {
                entry = new SaveDataDialogueLog.Entry("Recent Conversation", SaveDataDialogueLog.Priority.Standard);
            }
        }
    }
}
