namespace GalreTor.TEF.Norlavik {
    /// <summary>
    ///   Uma classe de recurso fortemente tipado, para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente,
    // ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Mensagens {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Mensagens() {
        }
        
        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache usada por essa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalreTor.TEF.Norlavik.Mensagens", typeof(Mensagens).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos que usam esta classe de recurso fortemente tipado.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string RESULTADO_NORLAVIK_0 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_0", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_1 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_1", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_10 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_10", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_2 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_2", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_3 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_3", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_4 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_4", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_5 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_5", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_6 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_6", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_7 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_7", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_8 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_8", resourceCulture);
            }
        }
        
        internal static string RESULTADO_NORLAVIK_9 {
            get {
                return ResourceManager.GetString("RESULTADO_NORLAVIK_9", resourceCulture);
            }
        }
        
        internal static string RESULTADO_PAGSEGURO_1001 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1001", resourceCulture);
            }
        }
        
        internal static string RESULTADO_PAGSEGURO_1002 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1002", resourceCulture);
            }
        }
        
        internal static string RESULTADO_PAGSEGURO_1003 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1003", resourceCulture);
            }
        }
        
        internal static string RESULTADO_PAGSEGURO_1004 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1004", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1005 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1005", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1006 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1006", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1007 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1007", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1008 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1008", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1009 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1009", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1010 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1010", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1011 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1011", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1012 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1012", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1013 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1013", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1014 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1014", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1015 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1015", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1016 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1016", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1017 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1017", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1018 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1018", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1019 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1019", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_1020 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-1020", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2001 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2001", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2002 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2002", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2003 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2003", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2004 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2004", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2005 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2005", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2022 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2022", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2023 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2023", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2024 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2024", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2026 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2026", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2027 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2027", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2028 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2028", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2029 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2029", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2030 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2030", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2031 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2031", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2032 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2032", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2033 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2033", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2036 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2036", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2037 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2037", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_2038 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-2038", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO_3000 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO-3000", resourceCulture);
            }
        }
        internal static string RESULTADO_PAGSEGURO0 {
            get {
                return ResourceManager.GetString("RESULTADO_PAGSEGURO0", resourceCulture);
            }
        }
    }
}
