<%@ Application Inherits="JalneNia.CustomerBookingAPI.WebApiApplication" Language="C#" %>
