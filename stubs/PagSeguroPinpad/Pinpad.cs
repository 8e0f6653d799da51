namespace PagSeguro.Pinpad { }
