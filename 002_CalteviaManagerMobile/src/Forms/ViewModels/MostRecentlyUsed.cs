/*
 * Keeps at most five recently used coded objects, oldest first. Adding an object whose Id is
 * already listed does nothing, so its position is not refreshed; otherwise it is appended and the
 * oldest entries are dropped. For example, a sixth distinct add removes the item at index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
   public class MostRecentlyUsed : Cacheable
   {
      public const Int32 MRUItemsCount = 5;
      public IList<CodedObjectVM> RecentCodedObjects { get; set; }

      public void AddCodedObject( CodedObjectVM co )
      {
         if( RecentCodedObjects == null ) {
            RecentCodedObjects = new List<CodedObjectVM>( MRUItemsCount + 1 );
         }
         if( RecentCodedObjects.Any( mru => mru.Id == co.Id ) ) {
		    return;
         } else {
            RecentCodedObjects.Add( co );
            while ( RecentCodedObjects.Count > MRUItemsCount ) {
               RecentCodedObjects.RemoveAt( 0 );
            }
         }
      }
   }
}
