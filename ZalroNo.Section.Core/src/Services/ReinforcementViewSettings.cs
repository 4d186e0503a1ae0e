using System.Windows;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// 緊張材の注記に出す値の表示設定。
/// </summary>
public sealed record ReinforcementViewSettings
{
    /// <summary>緊張材の注記に面積を出すか。</summary>
    public bool ShowArea { get; init; }

    /// <summary>緊張材の注記に単位重量を出すか。</summary>
    public bool ShowWeight { get; init; }

    /// <summary>緊張材の注記に被りを出すか。</summary>
    public bool ShowCover { get; init; }

    /// <summary>
    /// 緊張材の一覧を列ごとにまとめて表示するか。
    /// </summary>
    public bool DisplayByRow { get; init; }
}
