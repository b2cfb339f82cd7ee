using System;

namespace FastFotoCore.TwainMessageSuppressor
{
    /// <summary>
    /// Отключает окна которые показывает твейн драйвер.
    /// </summary>
    public interface ITwainWindowSuppressorProvider
    {
        bool shouldSuppress { get; set; }

        Action onWindowSuppressed { get; set; }
    }
}
