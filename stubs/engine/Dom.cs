// Stand-in for the browser engine's DOM (see WebBrowser.cs): HtmlAgilityPack nodes seen through
// Mono.WebBrowser's interfaces, answering as Internet Explorer's DOM did.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events that this engine never raises

namespace Mono.WebKit
{
    internal class Node : IElement
    {
        private static readonly string[] Blocks = { "p", "div", "br", "hr", "tr", "table", "tbody", "thead",
            "ul", "ol", "li", "dl", "dt", "dd", "h1", "h2", "h3", "h4", "h5", "h6", "title", "pre", "blockquote" };

        protected Document owner;
        protected internal HtmlNode node;

        internal Node(Document owner, HtmlNode node)
        {
            this.owner = owner;
            this.node = node;
        }

        public IElementCollection All => new Elements(owner, node.Descendants().Where(n => n.NodeType == HtmlNodeType.Element));
        public INode Parent => node.ParentNode == null ? null : node.ParentNode == owner.node ? owner : new Node(owner, node.ParentNode);
        /// <summary>
        /// Setting InnerHTML throws here; in a DOM it replaces the element's children with the
        /// parsed markup.
        /// </summary>
        public string InnerHTML { get => node.InnerHtml; set => throw WebBrowser.No(); }

        // Mono's DocumentText sets the document element's OuterHTML: that replaces the document.
        public string OuterHTML
        {
            get => node.OuterHtml;
            set { if (node != owner.node && node.ParentNode != owner.node) throw WebBrowser.No(); owner.Parse(value); }
        }

        // Text as innerText gave it: entities decoded, white space folded, a line a block.
        public string InnerText
        {
            get
            {
                StringBuilder text = new StringBuilder();
                AppendText(node, text);
                return Regex.Replace(text.ToString(), " *\n[ \n]*", "\r\n").Trim(' ', '\r', '\n');
            }
            set => throw WebBrowser.No();
        }

        private static void AppendText(HtmlNode n, StringBuilder text)
        {
            if (n.NodeType == HtmlNodeType.Text)
            {
                text.Append(HtmlEntity.DeEntitize(Regex.Replace(((HtmlTextNode)n).Text, "[ \t\r\n]+", " ")));
                return;
            }
            if (n.NodeType == HtmlNodeType.Comment || n.Name == "script" || n.Name == "style")
                return;
            bool block = Blocks.Contains(n.Name);
            if (block)
                text.Append('\n');
            foreach (HtmlNode child in n.ChildNodes)
                AppendText(child, text);
            text.Append(block ? "\n" : n.Name == "td" || n.Name == "th" ? " " : "");
        }

        // "className" is the class attribute; links come back absolute; a missing attribute is "".
        public string GetAttribute(string name)
        {
            string key = name.Equals("className", StringComparison.OrdinalIgnoreCase) ? "class" : name.ToLowerInvariant();
            string value = HtmlEntity.DeEntitize(node.GetAttributeValue(key, ""));
            Uri uri;
            if ((key == "href" || key == "src") && value != "" && Uri.TryCreate(new Uri(owner.Url), value, out uri))
                return uri.ToString();
            return value;
        }

        public IElementCollection GetElementsByTagName(string name)
        {
            return new Elements(owner, node.Descendants().Where(n => n.NodeType == HtmlNodeType.Element
                && n.Name.Equals(name, StringComparison.OrdinalIgnoreCase)));
        }

        public IElementCollection Children => throw WebBrowser.No();
        public int ClientWidth => throw WebBrowser.No();
        public int ClientHeight => throw WebBrowser.No();
        public int ScrollHeight => throw WebBrowser.No();
        public int ScrollWidth => throw WebBrowser.No();
        public int ScrollLeft { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public int ScrollTop { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public int OffsetHeight => throw WebBrowser.No();
        public int OffsetWidth => throw WebBrowser.No();
        public int OffsetLeft => throw WebBrowser.No();
        public int OffsetTop => throw WebBrowser.No();
        public IElement OffsetParent => throw WebBrowser.No();
        public string OuterText { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public string Style { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public int TabIndex { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        /// <summary>
        /// TagName throws here, whereas a DOM gives the element's tag name, upper-cased for HTML
        /// elements.
        /// </summary>
        public string TagName => throw WebBrowser.No();
        public bool Disabled { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public Stream ContentStream => throw WebBrowser.No();
        public IElement AppendChild(IElement child) => throw WebBrowser.No();
        public void Blur() => throw WebBrowser.No();
        public void Focus() => throw WebBrowser.No();
        public bool HasAttribute(string name) => throw WebBrowser.No();
        public void ScrollIntoView(bool alignWithTop) => throw WebBrowser.No();
        /// <summary>
        /// SetAttribute throws here, whereas a DOM sets or adds the attribute.
        /// </summary>
        public void SetAttribute(string name, string value) => throw WebBrowser.No();
        public IAttributeCollection Attributes => throw WebBrowser.No();
        public INodeList ChildNodes => throw WebBrowser.No();
        public INode FirstChild => throw WebBrowser.No();
        public INode InsertBefore(INode child, INode refChild) => throw WebBrowser.No();
        public INode ReplaceChild(INode child, INode oldChild) => throw WebBrowser.No();
        public INode RemoveChild(INode child) => throw WebBrowser.No();
        public INode AppendChild(INode child) => throw WebBrowser.No();
        public INode LastChild => throw WebBrowser.No();
        public string LocalName => throw WebBrowser.No();
        public INode Next => throw WebBrowser.No();
        public IDocument Owner => throw WebBrowser.No();
        public INode Previous => throw WebBrowser.No();
        public NodeType Type => throw WebBrowser.No();
        public string Value { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public IntPtr AccessibleObject => throw WebBrowser.No();
        public void FireEvent(string eventName) => throw WebBrowser.No();
        public void AttachEventHandler(string eventName, EventHandler handler) => throw WebBrowser.No();
        public void DetachEventHandler(string eventName, EventHandler handler) => throw WebBrowser.No();
        public void AttachEventHandler(string eventName, Delegate handler) => throw WebBrowser.No();
        public void DetachEventHandler(string eventName, Delegate handler) => throw WebBrowser.No();
        public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter,
            MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;
    }

    internal class Document : Node, IDocument
    {
        private readonly WebBrowser browser;

        internal Document(WebBrowser browser, string url, string html) : base(null, null)
        {
            this.browser = browser;
            owner = this;
            Url = url;
            node = Load(html);
        }

        private static HtmlNode Load(string html)
        {
            HtmlAgilityPack.HtmlDocument parsed = new HtmlAgilityPack.HtmlDocument();
            parsed.LoadHtml(html);
            return parsed.DocumentNode;
        }

        internal void Parse(string html)
        {
            node = Load(html);
            browser.Show();
        }

        public string Url { get; }
        /// <summary>
        /// Markup with no html element gives the document itself here; a browser's parser always
        /// creates an html element.
        /// </summary>
        public IElement DocumentElement => node.Element("html") == null ? this : new Node(this, node.Element("html"));

        public string Title
        {
            get
            {
                HtmlNode title = node.Descendants("title").FirstOrDefault();
                return title == null ? "" : new Node(this, title).InnerText;
            }
            set => throw WebBrowser.No();
        }

        public IElement Active => throw WebBrowser.No();
        public string ActiveLinkColor { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public IElementCollection Anchors => throw WebBrowser.No();
        public IElementCollection Applets => throw WebBrowser.No();
        public string Background { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public string BackColor { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        /// <summary>
        /// Body throws here, whereas a DOM returns the body element.
        /// </summary>
        public IElement Body => throw WebBrowser.No();
        public string Charset { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public string Cookie { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public IDocumentType DocType => throw WebBrowser.No();
        public string Domain => throw WebBrowser.No();
        public string ForeColor { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public IElementCollection Forms => throw WebBrowser.No();
        public IElementCollection Images => throw WebBrowser.No();
        public IDOMImplementation Implementation => throw WebBrowser.No();
        public string LinkColor { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public IElementCollection Links => throw WebBrowser.No();
        public IStylesheetList Stylesheets => throw WebBrowser.No();
        public string VisitedLinkColor { get => throw WebBrowser.No(); set => throw WebBrowser.No(); }
        public IWindow Window => throw WebBrowser.No();
        public IAttribute CreateAttribute(string name) => throw WebBrowser.No();
        public IElement CreateElement(string tagName) => throw WebBrowser.No();
        /// <summary>
        /// GetElementById throws here, whereas a DOM returns the first element with that id, or
        /// null.
        /// </summary>
        public IElement GetElementById(string id) => throw WebBrowser.No();
        public IElement GetElement(int x, int y) => throw WebBrowser.No();
        public void Write(string text) => throw WebBrowser.No();
        public string InvokeScript(string script) => throw WebBrowser.No();
        public event EventHandler LoadStopped;
    }

    internal class Elements : ArrayList, IElementCollection
    {
        internal Elements(Document owner, IEnumerable<HtmlNode> nodes)
        {
            foreach (HtmlNode node in nodes)
                Add(new Node(owner, node));
        }

        public new IElement this[int index] { get => (IElement)base[index]; set => base[index] = value; }
        INode INodeList.this[int index] { get => this[index]; set => throw WebBrowser.No(); }
    }
}
