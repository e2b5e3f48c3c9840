/*
 * Holds the observable list of document files shown by a view and delegates adding, removing,
 * loading and showing files to an IDocumentFileListController. Whenever items enter the
 * collection, the collection-changed handler attaches per-item remove and tap commands that call
 * back into the controller, so a file becomes interactive only once it is inserted.
 * HasDocumentFiles is raised again after changes so bindings can follow the switch between an
 * empty and a non-empty list, and CanAddDocumentFile gates the add command through its CanExecute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Reflection;
using Caltevia.Manager.Mobile.Forms.Extensions;
using System.Linq;
using System.Windows.Input;
using Caltevia.Manager.Mobile.utils;
using Caltevia.Manager.Mobile.Model;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
   public class DocumentFileListViewVM : NotifyPropertyChangedVM
   {
      /// <summary>
      /// Setting a different value raises the change and re-evaluates the add command's CanExecute,
      /// so a bound button updates at once; setting the same value does nothing.
      /// </summary>
      public bool CanAddDocumentFile {
         get { return canAddFiles; }
         set {
            if( value != canAddFiles ) {
               canAddFiles = value;
               RaisePropertyChanged( "CanAddDocumentFile" );
               ( AddDocumentFileCommand as Command )?.ChangeCanExecute();
            }
         }
      }

      public bool HasDocumentFiles { get { return DocumentFiles != null && DocumentFiles.Count > 0; } }

      public readonly static System.Collections.ObjectModel.ReadOnlyCollection<String> SupportedImageMimetypes
         = new List<String>() { "image/jpg", "image/jpeg", "image/png", "image/bmp", "image/gif" }.AsReadOnly();

      public ICommand AddDocumentFileCommand { get; private set; }

      public ObservableCollection<DocumentFileVM> DocumentFiles { get; private set; } = new ObservableCollection<DocumentFileVM>();
      /// <summary>
      /// Built once in the constructor from an embedded icon; it cannot be removed and starts
      /// marked as loading.
      /// </summary>
      internal DocumentFileVM PlaceholderImage { get; private set; }

      private IDocumentFileListController controller;

      private bool canAddFiles;

      public DocumentFileListViewVM( IDocumentFileListController controller )
      {
         this.controller = controller;
         PlaceholderImage = CreatePlaceholderImage();
         // Subscribed before any item is added, so every file inserted later receives its
         // commands.
         DocumentFiles.CollectionChanged += DocumentFiles_CollectionChanged;

         // A null controller makes the command do nothing. A returned file is inserted at index 0,
         // so the newest appears first; a null result adds nothing but still raises
         // HasDocumentFiles.
         AddDocumentFileCommand = new Command(async ( o ) => {
            if( controller != null ) {
               var file = await controller.AddDocumentFile( this );
               if( file != null ) {
                  DocumentFiles.Insert( 0, file );
               }
               RaisePropertyChanged( "HasDocumentFiles" );
            }
         }, ( o ) => CanAddDocumentFile );
      }

      private void DocumentFiles_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
      {
         // Add and Replace wire up the new items, while Remove and Reset pass the old items on.
         // Move changes no wiring but still raises HasDocumentFiles.
         switch( e.Action ) {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
               RegisterFiles( e.NewItems );
               break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
               UnregisterFiles( e.OldItems );
               break;
         }
         RaisePropertyChanged( "HasDocumentFiles" );
      }
      private void UnregisterFiles( System.Collections.IList oldItems )
      {
      }
      private void RegisterFiles( System.Collections.IList newItems )
      {
         foreach( DocumentFileVM img in newItems ) {
            // The file leaves the list only when the controller returns true and the file is still
            // present, so a second removal of the same file changes nothing. CanExecute reads the
            // file's own CanRemoveDocumentFile.
            img.RemoveDocumentFileCommand = new Command( async ( o ) => {
               if( controller != null ) {
                  if( await controller.RemoveDocumentFile( this, img ) ) {
                     if( DocumentFiles.Contains( img ) ) {
                        DocumentFiles.Remove( img );
                        RaisePropertyChanged( "HasDocumentFiles" );
                     }
                  }
               }
            }, ( o ) => img.CanRemoveDocumentFile );

            //Thumbnail tapped, load the image
            img.ThumbnailTappedCommand = new Command( async ( o ) => {
               if( controller == null ) return;
               // Document bytes are fetched from the controller on the first tap and kept on the
               // item, so later taps reuse them. If loading yields null, nothing is shown.
               if( img.DocumentData == null ) {
                  img.DocumentData = await controller.LoadDocumentFile( this, img );
               }
               if( img.DocumentData != null ) {
                  await controller.ShowDocumentFile( this, img );
               }
            } );
         }
      }

      private DocumentFileVM CreatePlaceholderImage()
      {
         // The placeholder thumbnail is read from a resource embedded in the assembly that holds
         // this class.
         var assembly = this.GetType().GetTypeInfo().Assembly;
         return new DocumentFileVM() {
                                        ThumbnailData = assembly.ReadResourceFile( assembly.GetResourceName( "icon_lap_photo.png" ) ),
                                        FileName = "placeholder_image",
                                        FileType = "image/png",
                                        CanRemoveDocumentFile = false,
                                        IsLoading = true
                                     };
      }



      }
}
