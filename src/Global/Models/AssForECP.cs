/*
 * Extends AssortmentItemData, redeclaring Location as a string and PharmId as a non-nullable
 * UInt64; these hide the inherited members of those names.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.ComponentModel.DataAnnotations;
using AUpload.Global;

namespace AUpload.Global.Models
{
    public class AssForECP : AssortmentItemData
    {
        /// <summary>
        /// Location ID
        /// </summary>
        [BsonElement("location")]
        public string Location { get; set; }
        /// <summary>
        /// Pharmacy ID
        /// </summary>
        [BsonElement("pharm_id")]
        public UInt64 PharmId { get; set; }
    }
}
