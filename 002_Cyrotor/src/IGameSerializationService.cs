/*
 * Save-game service that holds the current GameSaveDescriptor and raises GameSaving. It lists save
 * descriptors, optionally with autosaves, finds the most recent one, reads one from a file,
 * numbers file names incrementally, and saves asynchronously.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.LowLevel;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Serialization.Raw;
using UnityEngine;

public interface IGameSerializationService : IService
{
	// Events
	event EventHandler<GameSavingEventArgs> GameSaving;

	// Properties

	GameSaveDescriptor GameSaveDescriptor { get; set; }

	// Methods

	IEnumerable<GameSaveDescriptor> GetListOfGameSaveDescritors(bool withAutoSave = true);

	GameSaveDescriptor GetMostRecentGameSaveDescritor();

	int ProcessIncremental(string path, string fileNameWithoutExtension);

	/// <summary>
	/// Returns an IEnumerator that the caller steps through, for instance as a Unity coroutine.
	/// options defaults to GameSaveOptions.None.
	/// </summary>
	System.Collections.IEnumerator SaveGameAsync(string title, string outputFilePath, GameSaveOptions gameSaveOptions = GameSaveOptions.None);

	bool TryExtractGameSaveDescriptorFromFile(string outputFilePath, out GameSaveDescriptor gameSaveDescriptor, bool makeCurrent = true);
}
