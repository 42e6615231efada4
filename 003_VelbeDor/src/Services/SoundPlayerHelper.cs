/*
 * Plays WAV voice prompts stored under the application's Icons/Media folder, choosing the language
 * variant from OSCManager.LanguageIndex. The path builders append a language code to a step or
 * thumb name. Both play methods load the file with a 3 second load timeout on a thread-pool
 * thread. A missing path makes them return at once, and playback errors go only to debug output,
 * so callers get no exception from playback.
 */
using System.IO;
using System.Media;
using VelbeDor.Setting;

namespace VelbeDor.Services;

/// <summary>
/// 声音播放辅助类，用于播放指尖校准等语音提示
/// </summary>
public static class SoundPlayerHelper
{
    /// <summary>
    /// 播放指尖校准语音提示
    /// </summary>
    /// <param name="stepName">校准步骤名称，如 "down_left_1"</param>
    public static async Task PlayCalibrationSoundAsync(string stepName)
    {
        // Resolves the language-specific file first; if that file does not exist, PlaySoundAsync
        // returns without playing.
        await PlaySoundAsync(GetCalibrationSoundPath(stepName));
    }

    /// <summary>
    /// 播放 WAV 音频文件（同步播放，等待完成）
    /// </summary>
    /// <param name="soundPath">音频文件路径</param>
    public static async Task PlaySoundAsync(string soundPath)
    {
        // The returned task ends only when playback has finished, so an awaiting caller waits for
        // the length of the clip.
        if (string.IsNullOrEmpty(soundPath) || !File.Exists(soundPath))
        {
            return;
        }

        try
        {
            await Task.Run(() =>
            {
                using var player = new SoundPlayer(soundPath);
                player.LoadTimeout = 3000; // 超时时间(ms)
                player.Load(); // 提前加载,避免首次播放延迟
                player.PlaySync(); // 同步播放，阻塞直到播放完成
            });
        }
        catch (Exception ex)
        {
            // 静默失败，不影响主流程
            System.Diagnostics.Debug.WriteLine($"[SoundPlayerHelper] Failed to play sound: {soundPath}, Error: {ex.Message}");
        }
    }

    /// <summary>
    /// 非阻塞播放音频（异步启动但不等待完成）
    /// 适用于播放上下一步等提示语音，不阻塞主流程
    /// </summary>
    /// <param name="soundPath">音频文件路径</param>
    public static async Task PlaySoundAsyncNonBlocking(string soundPath)
    {
        // The task ends as soon as playback has started, not when the clip finishes.
        if (string.IsNullOrEmpty(soundPath) || !File.Exists(soundPath))
        {
            return;
        }

        try
        {
            // 在后台启动播放，但不等待完成
            await Task.Run(() =>
            {
                using var player = new SoundPlayer(soundPath);
                player.LoadTimeout = 3000; // 超时时间(ms)
                player.Load(); // 提前加载,避免首次播放延迟
                player.Play(); // 异步播放，立即返回
            });
            // 注意：不调用 PlaySync()，让播放在后台进行
        }
        catch (Exception ex)
        {
            // 静默失败，不影响主流程
            System.Diagnostics.Debug.WriteLine($"[SoundPlayerHelper] Failed to play sound non-blocking: {soundPath}, Error: {ex.Message}");
        }
    }

    /// <summary>
    /// 获取指尖校准音频文件路径
    /// </summary>
    /// <param name="stepName">如 "down_left_1"</param>
    private static string GetCalibrationSoundPath(string stepName)
    {
        // LanguageIndex is compared as text: "0", "1" and "2" pick zh, en and jp, and anything
        // else, including null, falls back to en. For step "down_left_1" with index "2" the file
        // is down_left_1_jp.wav.
        string langCode = OSCManager.LanguageIndex switch
        {
            "0" => "zh",
            "1" => "en",
            "2" => "jp",
            _ => "en"
        };
        string fileName = $"{stepName}_{langCode}.wav";

        string soundsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "Media");
        return Path.Combine(soundsDir, fileName);
    }


    public static string GetThumbSoundPath(string handType, bool isOn)
    {
        string langCode = OSCManager.LanguageIndex switch
        {
            "0" => "zh",
            "1" => "en",
            "2" => "jp",
            _ => "en"
        };
        string state = isOn ? "on" : "off";
        // The hand text is inserted as given, so "left" with isOn true and index "0" yields
        // left_thumb_on_zh.wav. Existence is not checked here, only when the path is played.
        string fileName = $"{handType}_thumb_{state}_{langCode}.wav";
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "Media", fileName);
    }
}
