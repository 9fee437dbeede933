/*
 * Supplies the calendar's event data, a chosen date-time plus a selection range, and a preset
 * label that sizes itself to its text, has no margin and shows white 14.25-point text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVLAVAN.HR.Controls.MonthCalendar
{
    public class TimeEventArgs : EventArgs
    {
        public DateTime SelectedDateTime { get; set; }
        public SelectionRange SelectionRange { get; set; }
    }

    public class MyLabel : Label
    {
        public MyLabel()
            : base()
        {
            this.AutoSize = true;
            this.Margin = new Padding(0);//设置外边距
            // The font family name is read from the language string table rather than fixed here,
            // and 134 is passed as the GDI character set.
            this.Font = new System.Drawing.Font(Language.StringTable.Day_SHorizontal, 14.25F, System.Drawing.FontStyle.Regular,
               System.Drawing.GraphicsUnit.Point, 134);
            this.ForeColor = System.Drawing.Color.White;

        }

        /// <summary>
        /// 使用LabelKey的目的是为了找到对应数组{DayOfWeek},或者{事件名称1,事件名称2,事件名称3}的翻译后的语言字符串
        /// </summary>
        public string LabelKey { get; set; }
    }
}
