using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Forms.Features.MainPages.Active;
using Caltevia.Manager.Mobile.Forms.Features.MainPages.MRU;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Wrappers;
using ReactiveUI;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    [ XamlCompilation( XamlCompilationOptions.Compile ) ]
    public partial class FavoritePortfoliosPage : CalteviaContentPage, IProvideCustomStyle
    {
        /* --------------------------------------------------------------------------- */
        #region Constructor



        DataGridColumnSizer columnSizer = new DataGridColumnSizer();

        public FavoritePortfoliosPage( )
        {
            InitializeComponent();

            columnSizer.DoubleTapWhiteSpaceResizing = true;
            columnSizer.DoubleTapColumnResizing = true;

            BindingContext = this;


            // Open Portfolio Grid
            dataGrid.ColumnSizer = columnSizer;

            gemsSearchBar.GetObservable( "FavoritePortfolios" )
                .SubscribeOn( RxApp.MainThreadScheduler )
                .Subscribe( x =>
                {
                    dataGrid.ItemsSource = x;
                    SelectSearchNamePortfolio.SelectedItem = gemsSearchBar.FavoritePortfolios;
                } );


            if( VMHelpers.IsReportingActive() == true )
            {
                columnOpenServices.IsVisible = false;
            }
        }
        #endregion



        /* --------------------------------------------------------------------------- */
        #region High dpi desplay specific buttons width

        private int columnWidthFavorite = 220;
        private int columnWidthOpen = 220;
        private int columnWidthClose = 220;
        private int columnWidthMru = 220;

        public FavoritePortfoliosPage( int winWidth ) : this()
        {
            ComputeDpiColumnWidth( winWidth );
        }

        private void ComputeDpiColumnWidth( int winWidth )
        {
#if __ANDROID__

            int portfolioColumnWidth = 140;

            int favoriteColumnWidth = columnWidthFavorite;
            int openColumnWidth = columnWidthOpen;
            int closeColumnWidth = columnWidthClose;
            int mruColumnWidth = columnWidthMru;


            // Favorite
            PortfolioColumnFavorites.Width = portfolioColumnWidth;
            FavoriteColumnFavorite.Width = favoriteColumnWidth;
            OpenColumnFavorite.Width = openColumnWidth;
            CloseColumnFavorite.Width = closeColumnWidth;
            MruColumnFavorite.Width = mruColumnWidth;

            // Open
            PortfolioColumnOpen.Width = portfolioColumnWidth;
            FavoriteColumnOpen.Width = favoriteColumnWidth;
            OpenColumnOpen.Width = openColumnWidth;
            CloseColumnOpen.Width = closeColumnWidth;
            MruColumnOpen.Width = mruColumnWidth;

            // Closed
            PortfolioColumnClosed.Width = portfolioColumnWidth;
            FavoriteColumnClosed.Width = favoriteColumnWidth;
            OpenColumnClosed.Width = openColumnWidth;
            CloseColumnClosed.Width = closeColumnWidth;
            MruColumnClosed.Width = mruColumnWidth;

            // Mru
            PortfolioColumnMru.Width = portfolioColumnWidth;
            FavoriteColumnMru.Width = favoriteColumnWidth;
            OpenColumnMru.Width = openColumnWidth;
            CloseColumnMru.Width = closeColumnWidth;
            MruColumnMru.Width = mruColumnWidth;
#endif

        }
        #endregion




        /* --------------------------------------------------------------------------- */
        #region Lists and methods to handle portfolio text changed

        List<PortfolioVM> _favoritePortfoliosCache;                 // cache for favorite portfolios
        List<PortfolioVM> _openPortfoliosCache;                     // cache for open portfolios  
        List<PortfolioVM> _closePortfoliosCache;                    // cache for closed portfolios   
        List<PortfolioVM> _lastUsedPortfoliosCache;                 // cache for MRU portfolios
        String _buildingNameCache;

        IEnumerable<PortfolioVM> _domainHighilightsFavoritePortfolios;
        IEnumerable<PortfolioVM> _domainHighilightsOpenPortfolios;
        IEnumerable<PortfolioVM> _domainHighlightsClosedPortfolios;
        IEnumerable<PortfolioVM> _domainHighlightsMruPortfolios;


        string _highlightedText;

        #endregion



        /* --------------------------------------------------------------------------- */
        #region Handle focus


        bool _highilightFavoritePortfolios(Predicate<PortfolioVM> predicate) =>
             ( _domainHighilightsFavoritePortfolios = ( from f in this._favoritePortfoliosCache where predicate( f ) select f ) ) != null;

        bool _highilightOpenPortfolios(Predicate<PortfolioVM> predicate) =>
           ( _domainHighilightsOpenPortfolios = ( from f in this._openPortfoliosCache where predicate( f ) select f ) ) != null;

        bool _highilightClosedPortfolios(Predicate<PortfolioVM> predicate) =>
           ( _domainHighlightsClosedPortfolios = ( from f in this._closePortfoliosCache where predicate( f ) select f ) ) != null;

        bool _highilightMruPortfolios(Predicate<PortfolioVM> predicate) =>
           ( _domainHighlightsMruPortfolios = ( from f in this._lastUsedPortfoliosCache where predicate( f ) select f ) ) != null;


#if __ANDROID__
        public bool GetEditText()
        {
            return true;
        }
#endif

        #endregion


    }
}
