/*
 * Loads the chat channel definitions from Blueprints/db_ChatChannels.json and looks one up by
 * language code.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Text = UnityEngine.UI.Text;
using UnityEngine.UI;
using MisaFen;

public class ChatChannelDataManager : DataManager<ChatChannelDataManager, ChatChannelData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine( "Blueprints", "db_ChatChannels.json" );
    }

    /// <summary>
    /// Compares codes without regard to case and returns the first match, so "EN" finds "en". With
    /// no match it falls back to the first entry with an empty code, or null.
    /// </summary>
    public ChatChannelData GetDataByLanguageCode(string languageCode)
    {
        List<ChatChannelData> dataList = GetDatabase();
        int dataCount = dataList.Count;
        ChatChannelData defaultData = null;
        for (int i = 0; i < dataCount; ++i)
        {
            ChatChannelData data = dataList[i];
            if (data.LanguageCode.ToLower() == languageCode.ToLower())
            {
                return data;
            }
            if (defaultData == null && string.IsNullOrEmpty(data.LanguageCode))
            {
                defaultData = data;
            }
        }
        return defaultData;
    }
}
