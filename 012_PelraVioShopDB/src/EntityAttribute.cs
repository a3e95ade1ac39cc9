/*
 * Attribute holding an entity's CREATE TABLE text plus a settable InitData string.
 */
using System;

namespace PelraVio.Shop.DB
{
	public class EntityAttribute : Attribute
	{
		public EntityAttribute(string ddl)
		{
			this.DDL = ddl;
		}
	   
		public string InitData{get;set;}
	
		public string DDL{get;set;}
	}
}
