using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml.XPath;
using System.Xml;


namespace Elvevik.iAP
{
	/// <summary>
	/// Reads Product nodes from XML into T; subclasses override HandleGameSpecificXML to fill extra
	/// fields.
	/// </summary>
	public class ProductImporter<T> where T:Product, new()
	{
	    public List<T> Import(string xmlPath)
	    {
	        //The native plugin needs an absolute path, so we prepend Application.dataPath 
	        xmlPath = Application.dataPath + xmlPath;
	        
	        FileStream fm = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);
	
	        if (fm.CanRead)
	        {
	            return Import(fm);
	        }
	
	        return null;
	    }
	    
	    public List<T> Import(byte[] data)
	    {
	        MemoryStream ms = new MemoryStream(data);
	
	        if (ms.CanRead)
	        {
	            return Import(ms);
	        }
	
	        return null;
	    }
	
	    public List<T> Import(Stream strm)
	    {
			List<T> products = new List<T>();
	        
	        //Open the xml file, and grab the "product" nodes
	        XmlReaderSettings settings = new XmlReaderSettings();
	        // A null resolver stops external entities and DTDs from being fetched while parsing.
	        settings.XmlResolver = null;
	        XPathDocument doc = new XPathDocument(XmlReader.Create(strm, settings));
	        if (doc != null)
	        {
	            XPathNavigator nav = doc.CreateNavigator();
	            XPathExpression exp = XPathExpression.Compile("//Product");
	
	            XPathNodeIterator xpathIterator = nav.Select(exp);
	            //See if there are "product" nodes.
	            foreach (XPathNavigator pr in xpathIterator)
	            {
	                //Grab the attributes of the current node, and build a product object with them
		            T product = new T();
		
		            product.ProductIdentifier  = GetAttributeValue(pr, "@ProductId");
		            // A product with no ProductId is logged and still added, with a null
		            // identifier.
		            if (product.ProductIdentifier == null)
		            {
		                Debug.LogWarning("ProductID is missing!");
		            }
		            
		            //Allow the project to deal with any custom data fields.
		            HandleGameSpecificXML(product, pr);
		            products.Add(product);
	            }
	        }
	
	        return products;
	    }
	
	    protected string GetAttributeValue(XPathNavigator nav, string attributeName)
	    {
	        XPathNavigator attNav = nav.SelectSingleNode(attributeName);
	        string res = null;
	        // Missing and empty attributes both give null.
	        if (attNav != null && !string.IsNullOrEmpty(attNav.Value))
	        {
	            res = attNav.Value;
	        }
	        return res;
	    }
	
	    protected virtual void HandleGameSpecificXML(T product, XPathNavigator navigator)
	    {}
	}
}
