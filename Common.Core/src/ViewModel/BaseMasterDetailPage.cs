/*
 * Master-detail page that pushes pages onto the detail navigation stack and forwards incoming
 * notification payloads to a virtual hook. The constructor subscribes to IncomingPayloadReceived
 * and drops that subscription when NavigationPageChanged arrives, so payloads reach
 * OnIncomingPayload only until the first navigation-page change. NavigateToPage closes the menu,
 * skips a page of the same type as the top one, and dismisses any modal page before pushing.
 */
using System;
using System.Linq;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	public class BaseMasterDetailPage : MasterDetailPage
	{
		public BaseMasterDetailPage()
		{
			subscribeToIncomingPayload();
		}

		public virtual void UnsubscribeFromMessages()
		{

		}

		protected virtual void SubscribeToMessages()
		{
		}

		void subscribeToIncomingPayload()
		{
			MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived",
			                                                                (app, payload) =>
				{
					OnIncomingPayload(payload);
				});

			MessagingCenter.Subscribe<ApplicationBase>(this, "NavigationPageChanged", sender =>
			                                                                                       {
				                                                                                       MessagingCenter
					                                                                                       .Unsubscribe<
						                                                                                       ApplicationBase
						                                                                                       , NotificationPayload
					                                                                                       >(this,
					                                                                                         "IncomingPayloadReceived");
			                                                                                       });
		}

		protected virtual void Initialize()
		{
		}

		protected virtual void OnIncomingPayload(NotificationPayload payload)
		{
		}

		public void NavigateToPage(Page page)
		{
			navigate(page, () => Detail.Navigation.SmartPush(page, false));
		}

		void navigate(Page page, Action navigationMethod)
		{
			// The menu closes even when the navigation is then skipped.
			IsPresented = false;
			var lastPage = Detail.Navigation.NavigationStack.LastOrDefault();

			// Types are compared, not instances, so a second page of the same class as the top
			// page is never pushed.
			if (lastPage != null && lastPage.GetType() == page.GetType())
				return;

			if (Detail.Navigation.ModalStack.Any())
			{
				try
				{
					// Errors while popping the modal page are swallowed, so the push still runs.
					Detail.Navigation.SmartPopModal(false);
				}
				catch (System.Exception)
				{
					// ignore
				}
			}

			navigationMethod();
		}
	}
}
