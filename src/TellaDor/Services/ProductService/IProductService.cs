namespace TellaDor.Services.ProductService
{
    // The product this build is (injected into the camera service; it calls nothing on it).
    public interface IProductService { }

    public class ProductService : IProductService { }
}
