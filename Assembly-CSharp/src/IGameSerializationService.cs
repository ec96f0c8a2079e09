/*
 * Save service holding the current save descriptor and listing descriptors, including the most
 * recent. SaveGameAsync returns an IEnumerator that is stepped by iterating it, with options
 * defaulting to None. It can read a descriptor from a file, making it current by default, and
 * raises a saving event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IGameSerializationService : IService
{
    event EventHandler<GameSavingEventArgs> GameSaving;

    GameSaveDescriptor GameSaveDescriptor { get; set; }

    IEnumerable<GameSaveDescriptor> GetListOfGameSaveDescritors();

    GameSaveDescriptor GetMostRecentGameSaveDescritor();

    IEnumerator SaveGameAsync(string title, string outputFilePath, GameSaveOptions gameSaveOptions = GameSaveOptions.None);

    bool TryExtractGameSaveDescriptorFromFile(string outputFilePath, out GameSaveDescriptor gameSaveDescriptor, bool makeCurrent = true);
}
