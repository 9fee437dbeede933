/*
 * Checks that a new MyLabel's font is StringTable.Day_SHorizontal at 14.25 points with GDI
 * character set 134.
 */
using EVLAVAN.HR.Controls.MonthCalendar;
using Xunit;

namespace EVLAVAN.HR.Tests
{
    public class CalendarTests
    {
        [Fact]
        public void MyLabelTakesItsFontFromTheStringTable()
        {
            using (var label = new MyLabel())
            {
                Assert.Equal(EVLAVAN.HR.Controls.MonthCalendar.Language.StringTable.Day_SHorizontal, label.Font.OriginalFontName);
                Assert.Equal(14.25F, label.Font.SizeInPoints);
                Assert.Equal(134, label.Font.GdiCharSet);
            }
        }
    }
}
