/*
 * Supplies the translated label, button and option texts for a properties dialog used by the image
 * editor. Each text property looks up its key under one fixed translation prefix on first read and
 * keeps the result for the rest of the page instance. OnInit attaches the empty Page_Load handler
 * before the base initialisation runs.
 */
using System;
using ImageStoreNET.Classes;
using ImageStoreNET.Edit;

namespace ImageStoreNET.Controls
{
	public class ImageMapPropertiesDialog : EditBaseForm
	{
		/// <summary>
		/// Each backing field stays null until its property is first read; a null result from the
		/// translation would be looked up again on the next read.
		/// </summary>
		private string _textOnlyShowOnDoubleClick;
		protected string TextOnlyShowOnDoubleClick
		{
			get
			{
				if (_textOnlyShowOnDoubleClick == null)
				{
					_textOnlyShowOnDoubleClick = EPiTranslate("TextOnlyShowOnDoubleClick", "Only show this dialog on double click");
				}
				return _textOnlyShowOnDoubleClick;
			}
		}

		private string _textLink;
		protected string TextLink
		{
			get
			{
				if (_textLink == null)
				{
					_textLink = EPiTranslate("TextLink", "Link");
				}
				return _textLink;
			}
		}

		private string _textTarget;
		protected string TextTarget
		{
			get
			{
				if (_textTarget == null)
				{
					_textTarget = EPiTranslate("TextTarget", "Open in");
				}
				return _textTarget;
			}
		}

		private string _textAltText;
		protected string TextAltText
		{
			get
			{
				if (_textAltText == null)
				{
					_textAltText = EPiTranslate("TextAltText", "Alt-text");
				}
				return _textAltText;
			}
		}

		private string _buttonOpenLinkTool;
		protected string ButtonOpenLinkTool
		{
			get
			{
				if (_buttonOpenLinkTool == null)
				{
					_buttonOpenLinkTool = EPiTranslate("ButtonOpenLinkTool", "Open LinkTool");
				}
				return _buttonOpenLinkTool;
			}
		}

		private string _buttonOK;
		protected string ButtonOK
		{
			get
			{
				if (_buttonOK == null)
				{
					_buttonOK = EPiTranslate("ButtonOK", "OK");
				}
				return _buttonOK;
			}
		}

		private string _buttonCancel;
		protected string ButtonCancel
		{
			get
			{
				if (_buttonCancel == null)
				{
					_buttonCancel = EPiTranslate("ButtonCancel", "Cancel");
				}
				return _buttonCancel;
			}
		}

		private string _targetOptionNewWindow;
		protected string TargetOptionNewWindow
		{
			get
			{
				if (_targetOptionNewWindow == null)
				{
					_targetOptionNewWindow = EPiTranslate("TargetOptionNewWindow", "New window");
				}
				return _targetOptionNewWindow;
			}
		}

		private string _targetOptionSameWindow;
		protected string TargetOptionSameWindow
		{
			get
			{
				if (_targetOptionSameWindow == null)
				{
					_targetOptionSameWindow = EPiTranslate("TargetOptionSameWindow", "Same window");
				}
				return _targetOptionSameWindow;
			}
		}

		private string _targetOptionTop;
		protected string TargetOptionTop
		{
			get
			{
				if (_targetOptionTop == null)
				{
					_targetOptionTop = EPiTranslate("TargetOptionTop", "Entire window");
				}
				return _targetOptionTop;
			}
		}


		/// <summary>
		/// InitializeComponent runs before base.OnInit, so Page_Load is attached before the base
		/// class raises Init.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Builds the full key by appending the short name to the fixed prefix, so "TextLink"
		/// becomes "/ImageStoreEPi/Application/ImageEditorImageMapPropertiesDialog/TextLink". The
		/// English fallback is passed along with that key.
		/// </summary>
		private string EPiTranslate(string that, string fallback)
		{
			return TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorImageMapPropertiesDialog/" + that, fallback);
		}

		private void Page_Load(object sender, EventArgs e)
		{
		}
	}
}
