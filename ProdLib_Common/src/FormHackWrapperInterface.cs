/*
 * Contract for a progress display that reports counts and text, tracks cancellation, and can be
 * shown or closed.
 */
using System;

namespace ProdLib_Common
{
    public interface FormHackWrapperInterface
    {
        void tick(long done, long total, bool downloading, bool refresh);
        void text(String text, bool refresh);
        bool cancelled { get; set; }

        void close();
        void show();
    }
}
