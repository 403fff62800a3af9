/*
 * Fills a modal dialog's title, body and dismiss labels from the data passed to the modal, falling
 * back to serialized default text IDs, and closes the modal when dismiss is clicked.
 * BindModalInstance must run first, because it stores the modal instance that OnDismissClicked
 * needs in order to close it.
 */
using UnityEngine;

public class MessageBox : MonoBehaviour
{
	[SerializeField]	private string m_defaultTitle = "id_error_title";
	[SerializeField]	private string m_defaultBody = "id_error_body";
	[SerializeField]	private string m_defaultDismiss = "id_dismiss";
		
	[SerializeField]	private UILabelLocalised m_title;
	[SerializeField]	private UILabelLocalised m_body;
	[SerializeField]	private UILabelLocalised m_dismiss;

	private IScreenModalInstance m_modalInstance;

	private void BindModalInstance(IScreenModalInstance instance)
	{
		m_modalInstance = instance;

		MessageBoxData data = instance.ProvidedShowData as MessageBoxData;
		// If the show data is missing or is another type, the labels keep whatever text IDs they
		// already had.
		if (data != null)
		{
			if (m_title != null)
			{
				// Only null falls back to the default; an empty string is passed through as the
				// text ID.
				m_title.TextID = data.Title ?? m_defaultTitle;
			}

			if (m_body != null)
			{
				m_body.TextID = data.Body ?? m_defaultBody;
			}

			if (m_dismiss != null)
			{
				m_dismiss.TextID = data.Dismiss ?? m_defaultDismiss;
			}
		}
	}

	private void OnDismissClicked()
	{
		// Does nothing if no modal has been bound.
		if (m_modalInstance != null)
		{
			m_modalInstance.Dismiss(null);
		}
	}

    public class MessageBoxData
    {
        public string Title;
        public string Body;
        public string Dismiss;
    }
}
