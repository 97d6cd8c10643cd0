// Stand-in for the GIS host's add-in library: the ribbon and program types that an add-in uses.
// It is not the host program; a host (the example, or a test) creates these and clicks the buttons.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Cadcorp.SIS.GisLink.Library
{
    /// <summary>
    /// Marks the class that the host creates, with the host's SisApplication, when it loads an add-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GisLinkProgramAttribute : Attribute
    {
        public GisLinkProgramAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// The host application as an add-in sees it: one ribbon group for the add-in to fill.
    /// </summary>
    public class SisApplication
    {
        public SisRibbonGroup RibbonGroup { get; } = new SisRibbonGroup();
    }

    public class SisRibbonGroup
    {
        public string Text { get; set; }

        public List<SisRibbonButton> Controls { get; } = new List<SisRibbonButton>();
    }

    public delegate void SisClickHandler(object sender, SisClickArgs e);

    /// <summary>
    /// What a click hands the button's handler: the map it acts on.
    /// </summary>
    public class SisClickArgs : EventArgs
    {
        public SisClickArgs(MapManager mapManager)
        {
            this.MapManager = mapManager;
        }

        public MapManager MapManager { get; }
    }

    /// <summary>
    /// A ribbon button; the host checks Enabled and the selection bounds before it calls Click.
    /// </summary>
    public class SisRibbonButton
    {
        private readonly SisClickHandler handler;

        public SisRibbonButton(string title, SisClickHandler handler)
        {
            this.Title = title;
            this.handler = handler;
        }

        public string Title { get; }
        public string Help { get; set; }
        public bool Enabled { get; set; }
        public bool Selected { get; set; }
        public bool LargeImage { get; set; }
        public int MinStatus { get; set; }
        public int MinSelection { get; set; }
        public int MaxSelection { get; set; }
        public string Filter { get; set; }
        public string Locus { get; set; }
        public string Class { get; set; }
        public Icon Icon { get; set; }

        public void Click(SisClickArgs e)
        {
            this.handler(this, e);
        }
    }
}
