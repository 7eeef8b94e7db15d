#pragma warning disable 1591

namespace QuateFen.Windows.Stores1 {
    using MaterialDesignThemes.Wpf;
    using MaterialDesignThemes.Wpf.Transitions;
    using QuateFen.Helper;
    using QuateFen.Model;
    using QuateFen.Windows;
    using QuateFen.Windows.Stores;
    using QuateFen.Windows.Stores.PO;
    using QuateFen.Windows.Units;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using WinFormsControlLibrary1;
    
    
    /// <summary>
    /// ItemStorage_Se
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class ItemStorage_Se : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        
        #line 344 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal QuateFen.Windows.Stores1.ItemStorage_Se SalesWinElement;
        
        #line default
        #line hidden
        
        
        #line 348 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.DataGrid StoresDG;
        
        #line default
        #line hidden
        
        
        #line 374 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.RadioButton Byname;
        
        #line default
        #line hidden
        
        
        #line 375 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.RadioButton Byid;
        
        #line default
        #line hidden
        
        
        #line 378 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.ComboBox com_Store;
        
        #line default
        #line hidden
        
        
        #line 401 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.TextBox txt_ItemsId;
        
        #line default
        #line hidden
        
        
        #line 432 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.StackPanel gr_Detils2;
        
        #line default
        #line hidden
        
        
        #line 448 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.CheckBox printbillA4;
        
        #line default
        #line hidden
        
        
        #line 449 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.CheckBox printbill;
        
        #line default
        #line hidden
        
        
        #line 453 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.Button BTN_BeginEditStores;
        
        #line default
        #line hidden
        
        
        #line 483 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.Button BTN_BeginEditItems;
        
        #line default
        #line hidden
        
        
        #line 501 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.TextBox txt_nameGro;
        
        #line default
        #line hidden
        
        
        #line 515 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.ComboBox Section;
        
        #line default
        #line hidden
        
        
        #line 519 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.ComboBox Printers;
        
        #line default
        #line hidden
        
        
        #line 531 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.Grid ST_BG;
        
        #line default
        #line hidden
        
        
        #line 534 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Media.ImageBrush img_bg;
        
        #line default
        #line hidden
        
        
        #line 540 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.Label label;
        
        #line default
        #line hidden
        
        
        #line 541 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.Label label2;
        
        #line default
        #line hidden
        
        
        #line 542 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.Label label3;
        
        #line default
        #line hidden
        
        
        #line 543 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.Label label4;
        
        #line default
        #line hidden
        
        
        #line 560 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.TextBox StoresFiltertxt;
        
        #line default
        #line hidden
        
        
        #line 603 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.DataGrid _BillSaleLog;
        
        #line default
        #line hidden
        
        
        #line 781 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
        internal System.Windows.Controls.DataGridCheckBoxColumn CHK_CheckBill;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/TORVIREL.SYSTEM;component/windows/stores1/itemstorage_se.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.SalesWinElement = ((QuateFen.Windows.Stores1.ItemStorage_Se)(target));
            return;
            case 2:
            this.StoresDG = ((System.Windows.Controls.DataGrid)(target));
            
            #line 365 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            this.StoresDG.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this._Stores_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 4:
            this.Byname = ((System.Windows.Controls.RadioButton)(target));
            
            #line 375 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            this.Byname.Checked += new System.Windows.RoutedEventHandler(this.Checked);
            
            #line default
            #line hidden
            return;
            case 5:
            this.Byid = ((System.Windows.Controls.RadioButton)(target));
            
            #line 376 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            this.Byid.Checked += new System.Windows.RoutedEventHandler(this.Checked);
            
            #line default
            #line hidden
            return;
            case 6:
            this.com_Store = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 7:
            this.txt_ItemsId = ((System.Windows.Controls.TextBox)(target));
            return;
            case 8:
            
            #line 417 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btn_Addg);
            
            #line default
            #line hidden
            return;
            case 9:
            this.gr_Detils2 = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 10:
            
            #line 445 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click_3);
            
            #line default
            #line hidden
            return;
            case 11:
            this.printbillA4 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 12:
            this.printbill = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 13:
            this.BTN_BeginEditStores = ((System.Windows.Controls.Button)(target));
            
            #line 453 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            this.BTN_BeginEditStores.Click += new System.Windows.RoutedEventHandler(this.Stores_BeginEdit);
            
            #line default
            #line hidden
            return;
            case 14:
            this.BTN_BeginEditItems = ((System.Windows.Controls.Button)(target));
            
            #line 483 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            this.BTN_BeginEditItems.Click += new System.Windows.RoutedEventHandler(this.Items_BeginEdit);
            
            #line default
            #line hidden
            return;
            case 15:
            
            #line 499 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
            
            #line default
            #line hidden
            return;
            case 16:
            this.txt_nameGro = ((System.Windows.Controls.TextBox)(target));
            return;
            case 17:
            this.Section = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 18:
            this.Printers = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 19:
            
            #line 521 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Btn_SaveGroups);
            
            #line default
            #line hidden
            return;
            case 20:
            this.ST_BG = ((System.Windows.Controls.Grid)(target));
            return;
            case 21:
            this.img_bg = ((System.Windows.Media.ImageBrush)(target));
            return;
            case 22:
            this.label = ((System.Windows.Controls.Label)(target));
            return;
            case 23:
            this.label2 = ((System.Windows.Controls.Label)(target));
            return;
            case 24:
            this.label3 = ((System.Windows.Controls.Label)(target));
            return;
            case 25:
            this.label4 = ((System.Windows.Controls.Label)(target));
            return;
            case 26:
            this.StoresFiltertxt = ((System.Windows.Controls.TextBox)(target));
            return;
            case 27:
            this._BillSaleLog = ((System.Windows.Controls.DataGrid)(target));
            
            #line 603 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            this._BillSaleLog.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this._BillSaleLog_MouseDoubleClick);
            
            #line default
            #line hidden
            return;
            case 29:
            this.CHK_CheckBill = ((System.Windows.Controls.DataGridCheckBoxColumn)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 3:
            
            #line 396 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.EditStoreBtn);
            
            #line default
            #line hidden
            break;
            case 28:
            
            #line 619 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.EditItemBtnClick);
            
            #line default
            #line hidden
            break;
            case 30:
            
            #line 792 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click_5);
            
            #line default
            #line hidden
            break;
            case 31:
            
            #line 868 "..\..\..\..\Windows\Stores1\ItemStorage_Se.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click_1);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
