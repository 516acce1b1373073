/*
 * Persists app settings and session values as indented JSON in appdata.json under BaseFolderPath,
 * with Data as the in-memory copy. The constructor either creates the file from a default
 * StorageModel or loads it. SetData updates chosen fields and writes the whole model back, while
 * SetDefaultValue fills empty languages in memory only. Read and write failures are reported to
 * Sentry and the app logger rather than thrown.
 */
using AlbeMex.Models;
using Newtonsoft.Json;
using Sentry;
using System;
using System.Collections.Generic;
using System.IO;

namespace AlbeMex.Services;

public class LocalStorageService : AppDataBase, ILocalStorageService
{
    /// <summary>
    /// Static, so saves from every instance in the process are serialised, not only those of a
    /// single instance.
    /// </summary>
    private static readonly object s_saveLock = new();

    private readonly AppConfigModel _appConfig;
    private readonly string _filePath;

    public LocalStorageService(AppConfigModel appConfig)
    {
        // The path must be set before the save or load below, since both use it.
        _filePath = Path.Combine(BaseFolderPath, "appdata.json");
        _appConfig = appConfig;
        Console.WriteLine(_filePath);
        if (!File.Exists(_filePath))
        {
            Console.WriteLine("Creating appdata.json as it does not exist.");
            // Data's initializer has already run, so this writes a default StorageModel.
            SaveDataToFile();
        }
        else
        {
            Console.WriteLine("appdata.json already exists.");
            LoadDataFromFile();
        }
    }

    public StorageModel Data { get; private set; } = new();

    /// <summary>
    /// A null argument leaves that field unchanged, so SetData cannot reset a field to null, while
    /// an empty string is stored. Every call rewrites the file, even when all arguments are null.
    /// </summary>
    public void SetData(string uuid = null, string accessToken = null, string refreshToken = null, string language = null,
        string sourceLanguage = null, string targetLanguage = null, bool? isSkipOnboarding = null, int? testInt = null,
        MeetingCacheModel currentMeetingInfo = null, HashSet<int> meetingIdsOfNeedReloadTranscript = null, string workspaceAlias = null, int? languageMode = null, string secondarySourceLanguage = null)
    {
        if (uuid != null)
        {
            Data.Uuid = uuid;
        }

        if (accessToken != null)
        {
            Data.AccessToken = accessToken;
        }

        if (refreshToken != null)
        {
            Data.RefreshToken = refreshToken;
        }

        if (language != null)
        {
            Data.Language = language;
        }

        if (sourceLanguage != null)
        {
            Data.SourceLanguage = sourceLanguage;
        }

        if (targetLanguage != null)
        {
            Data.TargetLanguage = targetLanguage;
        }
        
        if (currentMeetingInfo != null)
        {
            Data.CurrentMeetingInfo = currentMeetingInfo;
        }

        if (isSkipOnboarding != null)
        {
            Data.IsSkipOnboarding = (bool)isSkipOnboarding;
        }

        if (testInt != null)
        {
            Data.TestInt = (int)testInt;
        }

        if (meetingIdsOfNeedReloadTranscript != null)
        {
            Data.MeetingIdsOfNeedReloadTranscript = meetingIdsOfNeedReloadTranscript;
        }

        if (workspaceAlias != null)
        {
            Data.WorkspaceAlias = workspaceAlias;
        }

        if (languageMode != null)
        {
            Data.LanguageMode = (int)languageMode;
        }

        if (secondarySourceLanguage != null)
        {
            Data.SecondarySourceLanguage = secondarySourceLanguage;
        }
        
        SaveDataToFile();
    }

    /// <summary>
    /// Set the default language for source language and target language when data is empty.
    /// </summary>
    public void SetDefaultValue()
    {
        var defaultSourceLang = _appConfig.StreamingAsrLanguageOptions[_appConfig.AsrSourceLanguageDefaultIndex].Key;
        var defaultTargetLang =_appConfig.TranslationLanguageOptions[_appConfig.AsrTargetLanguageDefaultIndex].Key;
       
        // Only null or empty languages are replaced. Data is not saved here, so the defaults reach
        // the file on the next SetData call.
        Data.SourceLanguage = string.IsNullOrEmpty(Data.SourceLanguage) ? defaultSourceLang : Data.SourceLanguage;
        Data.TargetLanguage = string.IsNullOrEmpty(Data.TargetLanguage) ? defaultTargetLang : Data.TargetLanguage;
    }

    private void SaveDataToFile()
    {
        lock (s_saveLock)
        {
            var content = JsonConvert.SerializeObject(Data, Formatting.Indented);
            try
            {
                File.WriteAllText(_filePath, content);
            }
            catch (Exception e)
            {
                // The failure is wrapped with the file path and swallowed, so Data keeps its
                // in-memory values while the file may hold older content.
                var appendException = new Exception("file path: " + _filePath, e);
                SentrySdk.CaptureException(appendException);
                App.Logger.PrintExceptionDetails(appendException);
            }
        }
    }

    private void LoadDataFromFile()
    {
        try
        {
            // A file holding JSON null yields a fresh StorageModel. On any read or parse error,
            // Data keeps the default instance from its initializer.
            Data = JsonConvert.DeserializeObject<StorageModel>(File.ReadAllText(_filePath)) ?? new StorageModel();
        }
        catch (Exception e)
        {
            var appendException = new Exception("file path: " + _filePath, e);
            SentrySdk.CaptureException(appendException);
            App.Logger.PrintExceptionDetails(appendException);
        }
    }
}
