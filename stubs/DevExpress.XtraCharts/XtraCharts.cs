/*
 * Stand-in for the DevExpress XtraCharts chart control (a renderer), which no package registry
 * serves. Plain holders of what the program sets on a series and a secondary Y axis; nothing is
 * drawn.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.XtraCharts
{
    public enum ViewType
    {
        Bar,
        Line
    }

    public enum ScaleType
    {
        Qualitative,
        Numerical
    }

    public class Series
    {
        public Series(string name, ViewType view)
        {
            Name = name;
            View = view;
        }

        public string Name { get; set; }
        public ViewType View { get; set; }
        public object DataSource { get; set; }
        public ScaleType ArgumentScaleType { get; set; }
        public string ArgumentDataMember { get; set; }
        public ScaleType ValueScaleType { get; set; }
        public List<string> ValueDataMembers { get; } = new List<string>();
    }

    public class AxisTitle
    {
        public string Text { get; set; }
        public StringAlignment Alignment { get; set; }
        public bool Visible { get; set; }
        public Font Font { get; set; }
    }

    public class SecondaryAxisY
    {
        public SecondaryAxisY(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public AxisTitle Title { get; } = new AxisTitle();
    }
}
