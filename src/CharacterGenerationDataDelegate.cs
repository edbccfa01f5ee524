/*
 * Supplies named values to the character generation screen and runs a small file browser for
 * choosing .jpg or .png images. InitialiseDataDelegates registers one delegate per value, and most
 * of them read CharacterGenerationGameState on each update. It also stores the object in a static
 * field so the static browser methods and the entry callbacks can reach its state. The browser
 * state is the current path, the current file, the last error and a history of earlier paths, and
 * the sentinel ":root:" stands for the list of drives. Selecting an entry changes that state, and
 * the next update of "fileBrowserCurrentPath" lists the new location and saves it in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using UnityEngine;
using System.IO;

public class CharacterGenerationDataDelegate : DataDelegate {
    /// <summary>
    /// One entry in a browser listing (a drive, a directory or an image file), holding the callback
    /// that moves the browser to it.
    /// </summary>
    public class FileObjectWrapper {
        public string AbsoluteFileAndPath;
        public System.Action SetPathDelegate;

        public bool IsDirectory;
        public bool IsDrive;

        private string toString;

        /// <summary>
        /// Runs the entry's callback and clears the last error, so "fileBrowserSelectedFile" stops
        /// showing it; the static instance must already have been set by InitialiseDataDelegates.
        /// </summary>
        public void Select() {
            this.SetPathDelegate?.Invoke();
            instance.lastError = null;
        }

        /// <summary>
        /// Builds the label once and caches it, so later changes to the fields do not alter it.
        /// Drives show their full root in brackets, directories show their last name in brackets,
        /// and files show only their name, e.g. "C:\Pics\cat.png" gives "cat.png".
        /// </summary>
        public override string ToString() {
            if (string.IsNullOrEmpty(this.toString)) {
                if (this.IsDrive) {
                    this.toString = $"[{this.AbsoluteFileAndPath}]";
                } else if (this.IsDirectory) {
                    this.toString = $"[{new DirectoryInfo(this.AbsoluteFileAndPath).Name}]";
                } else {
                    this.toString = $"{Path.GetFileName(this.AbsoluteFileAndPath)}";
                }
            }
            return this.toString;
        }
    }

    /// <summary>
    /// Set by InitialiseDataDelegates; the static members and the wrapper callbacks all read
    /// through it, so that call has to run first.
    /// </summary>
    private static CharacterGenerationDataDelegate instance;

    /// <summary>
    /// Mirrors the contents of previousFilePaths so that a path is pushed at most once; each push
    /// and pop below updates both collections together.
    /// </summary>
    private readonly HashSet<string> previousFilePathSet = new HashSet<string>(StringComparer.Ordinal);
    private readonly Stack<string> previousFilePaths = new Stack<string>(32);
    private string currentFilePath;
    private string currentFile;
    private string lastError;
    private FileObjectWrapper[] previousFileObjects;

    /// <summary>
    /// With history, this returns to the last pushed path. Without history, it moves to the parent
    /// of the current path, first loading the saved or working directory when no path is set. From
    /// "C:\Pics" with empty history it goes to "C:\", and from "C:\" the parent is null so it goes
    /// to ":root:". At ":root:" it does nothing.
    /// </summary>
    public static void FileBrowserGoBack() {
        if (instance.currentFilePath == ":root:") { return; }      
        if (instance.previousFilePaths.Count > 0) {
            instance.currentFilePath = instance.previousFilePaths.Pop();
            instance.previousFilePathSet.Remove(instance.currentFilePath);

            instance.currentFile = instance.currentFilePath;

            return;
        }
        if (string.IsNullOrEmpty(instance.currentFilePath)) {
            var lastBrowsedPath = PlayerPrefs.GetString("LastFileBrowserPath", null);
            if (string.IsNullOrEmpty(lastBrowsedPath) || !Directory.Exists(lastBrowsedPath)) {
                lastBrowsedPath = Directory.GetCurrentDirectory();
            }
            instance.currentFilePath = lastBrowsedPath;
        }
        var parent = new DirectoryInfo(instance.currentFilePath).Parent;
        if (parent == null) {
            instance.currentFilePath = ":root:";
        } else {
            instance.currentFilePath = parent.FullName;
        }
        instance.currentFile = instance.currentFilePath;
    }

    public static string FileBrowserCurrentFile => instance.currentFile;

    /// <summary>
    /// True only for a path that names an existing file; directories, ":root:", null and empty all
    /// give false.
    /// </summary>
    public static bool FileBrowserHasValidFile() {
        var currentFile = instance.currentFile;
        if (currentFile == ":root:") { return false; }
        if (string.IsNullOrEmpty(currentFile)) { return false; }
        if (!File.Exists(currentFile)) { return false;}
        return true;
    }

    public override void InitialiseDataDelegates() {
        // Must come first, because the file browser lambdas below and the static methods use this
        // instance.
        instance = this;

        CreateDataDelegate<object[]>("charGenChildhoodOptions", CharacterGenerationGameState.GetCurrentPhaseOptions);
        // GetPointsRemaining is called on every update here, as in the counter below.
        CreateDataDelegate("charGenPointsRemaining", () => CharacterGenerationGameState.GetPointsRemaining().ToString());
        // Marked static, so the maximum is read once here and the same string is sent on every
        // update.
        CreateDataDelegate("charGenPointsMaximum", () => CharacterGenerationGameState.GetMaximumPoints().ToString(), true);
        CreateDataDelegate("charGenPointsCounter", () =>
            $"Points: {CharacterGenerationGameState.GetPointsRemaining()}");
        CreateDataDelegate("charGenChildhoodOptionDescription", () => CharacterGenerationGameState.CurrentOptionText);
        CreateDataDelegate("charGenMessage", () => CharacterGenerationGameState.GenerationMessage);
        CreateDataDelegate("charGenVigor", () => CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Vigor).ToString());
        CreateDataDelegate("charGenAcuity", () => CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Acuity).ToString());
        CreateDataDelegate("charGenWits", () => CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Wits).ToString());
        CreateDataDelegate("charGenGrit", () => CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Grit).ToString());
        CreateDataDelegate("charGenAge", () => CharacterGenerationGameState.GetAge().ToString());
        CreateDataDelegate("charGenStats", () => {
            var vigor = CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Vigor);
            var acuity = CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Acuity);
            var wits = CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Wits);
            var grit = CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Grit);
            return $"Vigor: {vigor}, Acuity: {acuity},\nWits: {wits}, Grit: {grit}";
        });
        CreateDataDelegate("charGenStatus", () =>
            CharacterGenerationGameState.IsValidCharacter() ? "SAVED\n(COMPLETE)" : "UNSAVED\n(INCOMPLETE)");
        CreateDataDelegate("charGenSkillList", CharacterGenerationGameState.GetSkills);
        CreateDataDelegate("charGenFlawList", CharacterGenerationGameState.GetFlawsAndRelationships);
        CreateDataDelegate("charGenGender", CharacterGenerationGameState.GetGender);
        CreateDataDelegate("charGenName", CharacterGenerationGameState.GetName);
        CreateDataDelegate("charGenRequirements", CharacterGenerationGameState.GetRequirements);
        // Lists the current location on each update and returns the array of entries. A missing
        // path is first filled from PlayerPrefs, falling back to the working directory when the
        // saved path is empty or no longer exists.
        CreateDataDelegate<object[]>("fileBrowserCurrentPath", () => {

            if (string.IsNullOrEmpty(currentFilePath)) {

                var lastBrowsedPath = PlayerPrefs.GetString("LastFileBrowserPath", null);
                if (string.IsNullOrEmpty(lastBrowsedPath) || !Directory.Exists(lastBrowsedPath)) {
                    lastBrowsedPath = Directory.GetCurrentDirectory();
                }
                currentFilePath = lastBrowsedPath;

                currentFile = currentFilePath;
            }

            // Builds the drive list; each drive's callback pushes the current path onto the
            // history unless it is already there, then enters that drive.
            if (currentFilePath == ":root:") {
                var logicalDrives = Directory.GetLogicalDrives().Select(x => new FileObjectWrapper {
                    AbsoluteFileAndPath = x,
                    IsDrive = true,
                    SetPathDelegate = () => {
                        if(!instance.previousFilePathSet.Contains(instance.currentFilePath)) {
                            instance.previousFilePaths.Push(instance.currentFilePath);
                            instance.previousFilePathSet.Add(instance.currentFilePath);
                        }
                        instance.currentFilePath = x;
                        instance.currentFile = x;
                    }
                });

                this.previousFileObjects = logicalDrives.ToArray();

                PlayerPrefs.SetString("LastFileBrowserPath", currentFilePath);
                PlayerPrefs.Save();
                return this.previousFileObjects;
            }

            try {

                // Directory callbacks record the current path in the history, as the drive
                // callbacks do, and then enter the directory, which the next update lists.
                var directories = Directory.GetDirectories(currentFilePath).Select(x => new FileObjectWrapper {
                    AbsoluteFileAndPath = x,
                    IsDirectory = true,
                    SetPathDelegate = () => {
                        if (!instance.previousFilePathSet.Contains(instance.currentFilePath)) {
                            instance.previousFilePaths.Push(instance.currentFilePath);
                            instance.previousFilePathSet.Add(instance.currentFilePath);
                        }
                        instance.currentFilePath = x;
                        instance.currentFile = x;
                    }
                });
                // Keeps only names ending in ".jpg" or ".png" in any case, so "a.PNG" stays and
                // "a.jpeg" does not. Choosing a file sets only currentFile, so the listing stays
                // where it is.
                var files = Directory.GetFiles(currentFilePath, "*.*").Where(x =>
                        x.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                        || x.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                    ).Select(x => new FileObjectWrapper {
                    AbsoluteFileAndPath = x,
                    IsDirectory = false,
                    SetPathDelegate = () => { instance.currentFile = x; }
                });

                // Union places the directories before the files; the result is kept so that a
                // later failed listing can fall back to it.
                this.previousFileObjects = directories.Union(files).ToArray();
                PlayerPrefs.SetString("LastFileBrowserPath", currentFilePath);
                PlayerPrefs.Save();

                return this.previousFileObjects;
							
            } catch (Exception e) {
                Debug.LogWarning("Caught file system exception, attempting to use previous FSOs.");

                var exceptionMessage = e.GetType().Name;
                // The case order matters: DirectoryNotFoundException derives from IOException and
                // would otherwise get the general message. Any other exception type shows its own
                // type name.
                switch (e) {
                    case DirectoryNotFoundException _: exceptionMessage = "Path does not exist"; break;
                    case IOException _: exceptionMessage = "Could not read or access path"; break;
                    // Access restriction
                    case UnauthorizedAccessException _:
                    case SecurityException _: exceptionMessage = "Insufficient user permissions"; break;
                }
                
                // The message stays until an entry's Select clears it, and it takes priority over
                // every other text in "fileBrowserSelectedFile".
                lastError = $"File system error: {exceptionMessage}";

                // Steps back to the last path in the history, if there is one, and returns the
                // previous listing unchanged; the next update then lists the restored path.
                if (this.previousFileObjects != null) {
                    if (instance.previousFilePaths.Count > 0) {
                        instance.currentFilePath = instance.previousFilePaths.Pop();
                        instance.previousFilePathSet.Remove(instance.currentFilePath);

                        instance.currentFile = instance.currentFilePath;
                    }

                    return this.previousFileObjects;
                }

                // With no earlier listing to fall back on, this shows the drives. currentFilePath
                // is left unchanged here, so the next update tries the same path again.
                var logicalDrives = Directory.GetLogicalDrives().Select(x => new FileObjectWrapper {
                    AbsoluteFileAndPath = x,
                    IsDrive = true,
                    SetPathDelegate = () => {
                        if (!instance.previousFilePathSet.Contains(instance.currentFilePath)) {
                            instance.previousFilePaths.Push(instance.currentFilePath);
                            instance.previousFilePathSet.Add(instance.currentFilePath);
                        }
                        instance.currentFilePath = x;
                        instance.currentFile = x;
                    }
                });

                this.previousFileObjects = logicalDrives.ToArray();
				
                return this.previousFileObjects;
            }
        });
        // Status line for the browser: the last error in red rich text; otherwise "No file
        // selected." for an empty file, "Computer" at the drive list, the raw path when it names
        // no file (such as a directory), or "Selected: " with the file name.
        CreateDataDelegate("fileBrowserSelectedFile", () => {
            if (!string.IsNullOrEmpty(lastError)) { return $"<#ff8888>{lastError}</color>"; }
            if (string.IsNullOrEmpty(currentFile)) { return "No file selected."; }
            if (currentFile == ":root:") { return "Computer"; }
            if (!File.Exists(currentFile)) {
                return currentFile;
            }
            return $"Selected: {Path.GetFileName(currentFile)}";
        });
    }
}
